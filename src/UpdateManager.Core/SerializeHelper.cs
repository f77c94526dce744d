using System;
using System.IO;
using System.Runtime.Serialization;

namespace UpdateManager.Core
{
    /// <summary>
    /// Чтение сохранённых данных: один файл DataContract-XML на ключ в папке настроек
    /// </summary>
    public static class SerializeHelper
    {
        private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UpdateManager");

        /// <summary>Данные, сохранённые под ключом, или null, если их нет</summary>
        public static T ReadData<T>(string key)
        {
            var path = Path.Combine(DataFolder, key + ".xml");
            if (!File.Exists(path)) return default(T);
            using (var stream = File.OpenRead(path))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
