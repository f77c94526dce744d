/*
 * Exception for password entry or reading failures; as a PackageGetException it is caught by both
 * Package.PackageVerefy overloads, which show its message.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class DecryptException : PackageGetException
    {
        public DecryptException() : this("Общая ошибка при вводе/чтении пароля.", null) { }

        public DecryptException(string message) : base(message) { }

        public DecryptException(string message, Exception exception) : base(message, exception) { }
    }
}
