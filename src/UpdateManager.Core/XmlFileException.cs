/*
 * Save-side exception; as a PackageSaveException it is caught by Package.PackageSave, which shows
 * its message and cleans the temporary area.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class XmlFileException : PackageSaveException
    {
        public XmlFileException() : this("Общая ошибка добавления файлов.", null) { }

        public XmlFileException(string message) : base(message) { }

        public XmlFileException(string message, Exception exception) : base(message, exception) { }

    }
}
