/*
 * Builds and opens update packages as gzip-compressed tar archives, using one temp folder for both
 * directions. PackageCreateFromCollection writes TempPath plus version.tar.gz from a data.xml
 * already staged in TempPath and the firmware of enabled devices. PackageGetFromTemp then copies
 * that archive to a path the user picks. PackageGetToTemp deletes TempPath and extracts a chosen
 * archive into it, so it wipes anything staged there. File errors come out as ArchFileException or
 * PackageArchGetException, with the first exception kept as the inner one.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace UpdateManager.Core
{
    /// <summary>
    /// Упаковка пакета обновления в tar.gz и распаковка его через временную папку
    /// </summary>
    public static class TarGzWorker
    {
        /// <summary>Временная папка пакета (с разделителем в конце)</summary>
        public static string TempPath { get; } = Path.Combine(Path.GetTempPath(), "UpdateManager") + Path.DirectorySeparatorChar;

        private static string ArchPath(string version)
        {
            // The version is used as given, so for "1.2" the path is TempPath + "1.2.tar.gz", for
            // both the build and the copy.
            return TempPath + version + ".tar.gz";
        }

        /// <summary>Упаковка data.xml и прошивок включённых устройств в TempPath\version.tar.gz</summary>
        public static void PackageCreateFromCollection(ObservableCollection<DeviceObject> devices, string version)
        {
            try
            {
                // Makes the folder for a first run or after CleanTemp; data.xml must already be
                // written here before this call.
                Directory.CreateDirectory(TempPath);
                // File.Create overwrites an earlier archive of the same version.
                using (var tar = TarArchive.CreateOutputTarArchive(new GZipOutputStream(File.Create(ArchPath(version))), Encoding.UTF8))
                {
                    AddFile(tar, TempPath + "data.xml", "data.xml");
                    // Disabled devices are skipped, so their firmware stays out of the archive.
                    foreach (var device in devices.Where(device => device.Enabled))
                        AddFile(tar, device.FirmWarePath, device.FirmWareFileName);
                }
            }
            catch (IOException e)
            {
                throw new ArchFileException("Ошибка добавления файлов: " + e.Message, e);
            }
        }

        private static void AddFile(TarArchive tar, string path, string name)
        {
            var entry = TarEntry.CreateEntryFromFile(path);
            // The entry name replaces the disk path, so each file sits at the archive root under
            // the given name.
            entry.Name = name;
            tar.WriteEntry(entry, false);
        }

        /// <summary>Сохранение собранного пакета в файл, выбранный пользователем</summary>
        public static void PackageGetFromTemp(string version)
        {
            using (var dialog = new SaveFileDialog { FileName = version + ".tar.gz", Filter = "Пакет обновления (*.tar.gz)|*.tar.gz" })
            {
                // A cancelled dialog returns without copying and without an error.
                if (dialog.ShowDialog() != DialogResult.OK) return;
                try
                {
                    // true overwrites a file that already exists at the chosen path.
                    File.Copy(ArchPath(version), dialog.FileName, true);
                }
                catch (IOException e)
                {
                    throw new ArchFileException("Ошибка сохранения пакета: " + e.Message, e);
                }
            }
        }

        /// <summary>Распаковка пакета, выбранного пользователем, в TempPath</summary>
        public static bool PackageGetToTemp()
        {
            using (var dialog = new OpenFileDialog { Filter = "Пакет обновления (*.tar.gz)|*.tar.gz" })
            {
                // Short-circuit: on cancel it returns false and leaves TempPath untouched.
                return dialog.ShowDialog() == DialogResult.OK && PackageGetToTemp(dialog.FileName);
            }
        }

        /// <summary>Распаковка пакета в TempPath</summary>
        public static bool PackageGetToTemp(string path)
        {
            // Runs before the archive is opened, so TempPath is emptied even when the path turns
            // out unreadable.
            CleanTemp();
            try
            {
                using (var tar = TarArchive.CreateInputTarArchive(new GZipInputStream(File.OpenRead(path)), Encoding.UTF8))
                {
                    tar.ExtractContents(TempPath);
                }
            }
            catch (Exception e) when (e is IOException || e is SharpZipBaseException || e is ArgumentException)
            {
                // Only file errors, SharpZipLib errors and argument errors are wrapped; other
                // exceptions pass through as they are.
                throw new PackageArchGetException("Ошибка чтения архива " + path + ": " + e.Message, e);
            }
            // Failures throw instead of returning, so false comes only from the dialog overload.
            return true;
        }

        /// <summary>Удаление временной папки</summary>
        public static void CleanTemp()
        {
            if (Directory.Exists(TempPath))
                Directory.Delete(TempPath, true);
        }
    }
}
