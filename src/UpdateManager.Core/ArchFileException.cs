/*
 * Exception for failures while adding files to a package; deriving from PackageSaveException lets
 * Package.PackageSave catch and report it.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class ArchFileException : PackageSaveException
    {
        public ArchFileException() : this("Общая ошибка добавления файлов.",null) {}

        public ArchFileException(string message) : base(message) { }

        public ArchFileException(string message, Exception exception) : base(message, exception) { }

    }
}
