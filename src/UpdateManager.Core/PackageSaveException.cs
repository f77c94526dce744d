/*
 * Base exception for building a package; Package.PackageSave catches it and its subclasses, shows
 * the message and cleans the temporary area.
 */
using System;

namespace UpdateManager.Core
{
    /// <summary>
    /// Общий класс исключения при записи пакета
    /// </summary>
    [Serializable()]
    public class PackageSaveException : Exception
    {
        public PackageSaveException() : this("Общая ошибка создания пакета.",null) { }

        public PackageSaveException(string message) : base(message) { }

        public PackageSaveException(string message, Exception exception) : base(message, exception) { }


    }
}
