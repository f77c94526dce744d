/*
 * Appends timestamped lines to UpdateManager.log: one when a package build starts, with its
 * version and host, and one per device with its firmware file, version and MD5. Each call opens
 * the file, appends one line and closes it.
 */
using System;
using System.IO;

namespace UpdateManager.Core
{
    /// <summary>
    /// Журнал создания пакетов: текстовый файл UpdateManager.log рядом с TempPath
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// The log sits in the temp folder itself, beside TarGzWorker's UpdateManager folder, so
        /// CleanTemp deleting that folder keeps the log.
        /// </summary>
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "UpdateManager.log");

        public static void AddStartString(Package package)
        {
            Write("Создание пакета версии " + package.PackageVersion + ", хост " + package.Host);
        }

        public static void AddStringWithDevice(DeviceObject device)
        {
            Write(device.DeviceName + ": файл " + device.FirmWareFileName + ", версия " + device.CurrentVersion + ", MD5 " + device.FirmWareMD5);
        }

        private static void Write(string line)
        {
            File.AppendAllText(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
    }
}
