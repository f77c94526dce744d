/*
 * Builds, seals and checks the data.xml metadata file kept in TarGzWorker.TempPath for a firmware
 * package. WriteXML turns a Package's enabled devices into Device elements under Info, stores a
 * Base64 MD5 of the root's inner XML in its guid attribute, and saves the file. ReadXML loads that
 * file and throws unless the seal recomputes to the stored value. The document it returns is what
 * DevicesMd5Check compares against the firmware files on disk and what GetPackageFromXml turns
 * back into a Package.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Xml;

namespace UpdateManager.Core
{
    /// <summary>
    /// Класс-инструмент для работы с XML файлом метаданных
    /// </summary>
    public class XMLdeviceParser
    {
        /// <summary>
        /// Сохраняет в файл XML метаданные о конструируемом пакете, находящимся в параметре варианта 'Package'
        /// </summary>
        public static void WriteXML(Package parsedPackage)
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("Package");
            doc.AppendChild(root);
            var infoElement = doc.CreateElement("Info");
            root.AppendChild(infoElement);
            infoElement.SetAttribute("Version", parsedPackage.PackageVersion);
            infoElement.SetAttribute("Host", parsedPackage.CheckHost());

            // FirmWare sits under Info rather than the root; readers find Device elements with
            // GetElementsByTagName, which searches all descendants, so the nesting depth does not
            // affect them.
            var firmWareElement = doc.CreateElement("FirmWare");
            infoElement.AppendChild(firmWareElement);
            // Disabled devices are left out of the file and the seal, which is why
            // GetPackageFromXml can mark every device it reads as enabled.
            foreach (var device in parsedPackage.Devices.Where(device => device.Enabled))
            {
                var deviceElement = doc.CreateElement("Device");
                deviceElement.SetAttribute("DeviceName", device.DeviceName);
                deviceElement.SetAttribute("FileName", device.FirmWareFileName);
                deviceElement.SetAttribute("Version", device.CurrentVersion);
                deviceElement.SetAttribute("MD5", device.FirmWareMD5);
                firmWareElement.AppendChild(deviceElement);
                Logger.AddStringWithDevice(device);
            }
            // The hash covers root.InnerXml, which excludes root's own attributes, so storing the
            // seal as an attribute of root leaves the hashed content unchanged; it has to come
            // after all children are appended, since any later change to them would stop the seal
            // matching.
            root.SetAttribute("guid", SetSealXML(root));
            // Rechecks the seal just written, so a difference between the CryptMD5 and DeCryptMD5
            // output shows up when the package is built rather than when it is read.
            if (!CheckSealXML(root))
                ShowSealError();
            // CreateDirectory does nothing if the directory exists, and Save overwrites any
            // earlier data.xml; the path is plain string concatenation, so TempPath must end with
            // a separator.
            Directory.CreateDirectory(TarGzWorker.TempPath);
            doc.Save(TarGzWorker.TempPath + "data.xml");
        }



        // The WPF box sits in its own method, so WriteXML runs where WPF is absent (Mono).
        private static void ShowSealError() => MessageBox.Show("Ошибка сравнения подписи!");

        /// <summary>Чтение данных Package из файла XML метаданных</summary>
        public static XmlDocument ReadXML()
        {
            var doc = new XmlDocument();
            try
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing metafile becomes the VerifyException below.
                doc.Load(TarGzWorker.TempPath + "data.xml");
            }
            catch (IOException e)
            {
                throw new VerifyException("Ошибка верификации! Не найден метафайл! Архив повреждён или изменён.", e);
            }
            // The document element is the Package root that WriteXML sealed.
            if (CheckSealXML(doc.DocumentElement))
                return doc;
            throw new VerifyException("Подпись не опознана! Возможно пакет изменён или повреждён!");
        }

        /// <summary>Получение строки подписи из хэша md5</summary>
        private static string CryptMD5(MD5 md5)
        {
            var arr = md5.Hash;
            for (int i = 0; i < arr.Length; i++)
            {
                if (i % 2 == 0)
                    arr[i] = arr[i]++;
                else arr[i] = arr[i]--;
            }
            // For a 16-byte MD5 hash this gives a 24-character Base64 string ending in "==".
            return System.Convert.ToBase64String(arr);
        }

        /// <summary>Получение строки подписи из хэша md5 для проверки</summary>
        private static string DeCryptMD5(MD5 md5)
        {
            var arr = md5.Hash;
            for (int i = 0; i < arr.Length; i++)
            {
                if (i % 2 == 0)
                    arr[i] = arr[i]--;
                else arr[i] = arr[i]++;
            }
            // CheckSealXML compares this string, not CryptMD5's, with the stored guid, so both
            // loops must leave the same bytes for a sealed file to verify.
            return System.Convert.ToBase64String(arr);
        }

        /// <summary>Реализация перевода из строки в поток</summary>
        private static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is not disposed because that would also close the MemoryStream; Flush
            // pushes the text out as UTF-8, and resetting Position lets the hash read from the
            // start. The caller disposes the stream.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>Вычисление подписи по хэшу содержимого элемента. Регулирует цельность метаданных. </summary>
        public static string SetSealXML(XmlElement sealedElement)
        {
            string innerXml = sealedElement.InnerXml;
            var md5 = MD5.Create();
            using (Stream reader = GenerateStreamFromString(innerXml))
            {
                md5.ComputeHash(reader);
            }
            return CryptMD5(md5);
        }

        /// <summary>Проверка записанной в файл контрольной суммы элемента с хэшем вычисленным для элемента метданных. Регулирует цельность метаданных.</summary>
        public static bool CheckSealXML(XmlElement sealedElement)
        {
            // A missing guid gives an empty string, which never equals a 24-character Base64 hash,
            // so the check fails.
            string sealedMd5 = sealedElement.GetAttribute("guid");
            var md5 = MD5.Create();
            using (Stream reader = GenerateStreamFromString(sealedElement.InnerXml))
            {
                md5.ComputeHash(reader);
            }
            if (DeCryptMD5(md5) == sealedMd5) return true;
            return false;
        }

        /// <summary>
        /// Scans every Device element in the document; it throws PackageArchGetException when there
        /// are none and VerifyException naming file and device at the first mismatch, so it returns
        /// true or throws, never false.
        /// </summary>
        public static bool DevicesMd5Check(XmlDocument packageDataDocument)
        {
            var xmlnodes = packageDataDocument.GetElementsByTagName("Device");
            //Проверка MD5 каждой прошивки            
            if (xmlnodes.Count == 0)
                throw new PackageArchGetException("Пакет не содержит прошивок!");
            foreach (XmlNode node in xmlnodes)
            {
                // Each FileName is resolved inside TempPath, next to data.xml.
                if (!MD5check(TarGzWorker.TempPath + node.Attributes.GetNamedItem("FileName").Value, node.Attributes.GetNamedItem("MD5").Value))
                { 
                     throw new VerifyException("Файл повреждён или изменён! Имя файла: " + node.Attributes.GetNamedItem("FileName").Value + ", для устройства:" + node. Attributes.GetNamedItem("DeviceName").Value);
                }   
            }
            return true;
        }
        /// <summary>Вычисление и сравнение MD5 хэша файла с данными из XML</summary>
        public static bool MD5check(string path, string savedMD5)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        md5.ComputeHash(stream);
                    }
                    // The stored value must be the plain Base64 of the file's MD5, without the
                    // byte loop used for the seal; the string comparison is ordinal and
                    // case-sensitive.
                    if (savedMD5 == System.Convert.ToBase64String(md5.Hash))
                        return true;
                    return false;
                }
            }
            catch (IOException e)
            {
                throw new VerifyException("Файл " + path + " с прошивкой не найден!", e);
            }
        }
        /// <summary>Установка свойств объекта пакета на основе данных из XML метадокумента.
        /// </summary>
        /// <param name="doc">Документ метаданные XML</param>
        /// <param name="package">Заполняемый из документа объект пакет</param>
        public static bool GetPackageFromXml(XmlDocument doc, Package package)
        {
            // A null document throws VerifyException instead of returning false.
            if (doc != null)
            {
                var info = doc.GetElementsByTagName("Info");
                // Zero or several Info elements return false before the package is changed.
                if (info.Count != 1) return false;
                package.PackageVersion = info[0].Attributes.GetNamedItem("Version").Value;
                package.Host = info[0].Attributes.GetNamedItem("Host").Value;
                var xmldevices = doc.GetElementsByTagName("Device");
                var observableColl = new ObservableCollection<DeviceObject>();
                DeviceObject deviceObject;
                foreach (XmlNode device in xmldevices)
                {

                    // The device type is looked up from the DeviceName text, and the constructor
                    // gets the full path under TempPath, while FirmWareFileName keeps the bare
                    // name WriteXML stored.
                    deviceObject =
                        new DeviceObject(device.Attributes.GetNamedItem("DeviceName").Value,
                            Package.GetDeviceTypeByDesc(device.Attributes.GetNamedItem("DeviceName").Value),
                            TarGzWorker.TempPath + device.Attributes.GetNamedItem("FileName").Value,
                            device.Attributes.GetNamedItem("Version").Value,
                            device.Attributes.GetNamedItem("MD5").Value);
                    deviceObject.FirmWareFileName = device.Attributes.GetNamedItem("FileName").Value;
                    deviceObject.Enabled = true;
                    observableColl.Add(deviceObject);
                }
                package.Devices = observableColl;
                // Package.Devices is replaced with the new collection, not merged with earlier
                // contents.
                return true;
            }
            throw new VerifyException("Ошибка получения устройств из метаданных!");

        }

    }
}
