/*
 * Exception for failures reading a package archive; its PackageGetException base makes
 * PackageVerefy catch it, show the message and clean the temporary area.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class PackageArchGetException : PackageGetException
    {
        public PackageArchGetException() : this("Общая ошибка при чтении архива.", null) { }

        public PackageArchGetException(string message) : base(message) { }

        public PackageArchGetException(string message, Exception exception) : base(message, exception) { }


    }
}
