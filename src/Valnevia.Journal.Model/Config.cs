/*
 * Stores the connection string and log level name as XML in a folder under the machine-wide Common
 * Documents folder; the folder and file names come from Settings. Load reads that file when it
 * exists and otherwise returns defaults. Save writes the current values back and replaces the
 * file. The log level falls back to the NLog Error level name whenever it is unset.
 */
using Valnevia.Journal.Model.Properties;
using NLog;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Valnevia.Journal.Model
{
    /// <summary>
    /// Конфiг.
    /// </summary>
    public class Config
    {
        private Config()
        {
            // These defaults apply to instances built here, including the ones Load returns when
            // the file is missing or reading fails.
            LogLevel = NLog.LogLevel.Error.Name;
        }

        /// <summary>
        /// Строка подключения.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Уровень отладочного логгирования.
        /// </summary>
        public string LogLevel { get; set; }

        /// <summary>
        /// Сохранить конфиг.
        /// </summary>
        public void Save()
        {
            // Creates the config folder when it is absent so the stream below can open; an
            // existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(GetConfigPath()));

            // FileMode.Create truncates an existing file, so no leftover XML from a longer earlier
            // file remains after the new content.
            using (FileStream fileStream = new FileStream(GetConfigPath(), FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(fileStream, this);
            }
        }

        /// <summary>
        /// Загрузить конфиг.
        /// </summary>
        public static Config Load(out bool loaded)
        {
            try
            {
                // This is set up front, so a missing file still counts as loaded and yields
                // defaults; only an exception clears it.
                loaded = true;

                string configPath = GetConfigPath();
                if (File.Exists(configPath))
                {
                    using (FileStream fileStream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Config));
                        Config config = serializer.Deserialize(fileStream) as Config;
                        // A file with no log level, or an empty one, gets the Error level; a null
                        // deserialization result throws here and ends in the catch.
                        if (string.IsNullOrEmpty(config.LogLevel))
                        {
                            config.LogLevel = NLog.LogLevel.Error.Name;
                        }

                        return config;
                    }
                }

                return new Config();
            }
            catch (Exception)
            {
                loaded = false;
                return new Config();
            }
        }

        /// <summary>
        /// Путь к папке с конфигом.
        /// </summary>
        public static string GetConfigFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Settings.Default.ConfigFolder);
        }

        /// <summary>
        /// Путь к файлу конфига.
        /// </summary>
        public static string GetConfigPath()
        {
            return Path.Combine(GetConfigFolder(), GetConfigFileName());
        }

        /// <summary>
        /// Имя файла конфига.
        /// </summary>
        public static string GetConfigFileName()
        {
            return Settings.Default.ConfigFileName;
        }
    }
}
