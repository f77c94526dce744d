/*
 * Exception for failed package checks; as a PackageGetException it makes PackageVerefy report the
 * message and return false.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class VerifyException : PackageGetException
    {
        public VerifyException() : this("Общая ошибка при проверке пакета", null) { }

        public VerifyException(string message) : base(message) { }

        public VerifyException(string message, Exception exception) : base(message, exception) { }
    }
}
