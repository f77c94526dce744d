/*
 * Base exception for reading a package; both PackageVerefy overloads catch it and its subclasses,
 * report the message and return false.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class PackageGetException : Exception
    {
        public PackageGetException() : this("Общая ошибка при чтении пакета.", null) { }

        public PackageGetException(string message) : base(message) { }

        public PackageGetException(string message, Exception exception) : base(message, exception) { }
    }
}
