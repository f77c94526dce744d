/*
 * Keeps a process-wide table from six-character serial prefixes to DeviceCodeInfo records loaded
 * from an XML list. Until Init has loaded a file, GetDeviceInfo returns only
 * DeviceCodeInfo.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using NLog;
using System.Text.RegularExpressions;

namespace VELRENIA.Model
{
    public static class HopeToDevice
    {
        private static readonly Dictionary<string, DeviceCodeInfo> _dictionary = new Dictionary<string, DeviceCodeInfo>();

        public static void Init(string fileName)
        {
            var xmlSerializer = new XmlSerializer(typeof(List<DeviceCodeInfo>));
            try
            {
                List<DeviceCodeInfo> list;
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    try
                    {
                        list = xmlSerializer.Deserialize(fileStream) as List<DeviceCodeInfo>;
                    }
                    catch (Exception e)
                    {
                        NLog.LogManager.GetCurrentClassLogger().Error(e, "Сбой при чтении файла исполнений счетчиков: ");
                        // A deserialization failure is logged and the previously loaded table is
                        // kept.
                        return;
                    }
                }
                if (list == null)
                {
                    return;
                }

                // The table is cleared only after a successful read. A duplicate or null HopeCode
                // then makes Add throw; the outer catch logs it, and the table keeps only the
                // entries added before that record.
                _dictionary.Clear();
                foreach (var i in list)
                {
                    _dictionary.Add(i.HopeCode, i);
                }
            }
            catch (Exception e)
            {
                NLog.LogManager.GetCurrentClassLogger().Error(e,"Сбой при обработке файла исполнений счетчиков: ");
            }
        }

        public static DeviceCodeInfo GetDeviceInfo(string serialNumber)
        {
            // A null serial, or one not starting with six digits, gets the shared Default.
            // Otherwise "123456789" is looked up as "123456".
            if (serialNumber == null || !Regex.IsMatch(serialNumber, @"^\d{6}"))
            {
                return DeviceCodeInfo.Default;
            }
            DeviceCodeInfo r;
            if (!_dictionary.TryGetValue(serialNumber.Substring(0, 6), out r))
            {
                return DeviceCodeInfo.Default;
            }
            return r;
        }
    }
}
