/*
 * Exception for password entry or reading failures while saving; as a PackageSaveException it is
 * caught by Package.PackageSave, which reports it and cleans up.
 */
using System;

namespace UpdateManager.Core
{
    [Serializable()]
    public class EncryptExeption : PackageSaveException
    {
        public EncryptExeption() : this("Общая ошибка при вводе/чтении пароля.", null) { }

        public EncryptExeption(string message) : base(message) { }

        public EncryptExeption(string message, Exception exception) : base(message, exception) { }
    }
}
