/*
 * Describes one device in an update package: its type, display name, version strings, firmware
 * file path, file name and MD5 sum, and an enabled flag. The object is data-contract serializable,
 * so Package can store and restore whole collections of it. Only FirmWarePath and Enabled raise
 * PropertyChanged when set, so bound views refresh for those two alone.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace UpdateManager.Core
{
    /// <summary>
    /// Класс хранения информации об устройстве
    /// </summary>
    [DataContract()]
    public class DeviceObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; the default empty name tells listeners that
        /// any property may have changed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (null != PropertyChanged)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Поля и свойства

        [DataMember()]
        public DeviceTypes DeviceType { get; set; }

        [DataMember()]
        public string DeviceName { get; set; }

        [DataMember()]
        public string CompatibleVersion { get; set; }

        [DataMember()]
        public string CurrentVersion { get; set; }

        /// <summary>
        /// The backing field is itself marked as a data member, so it is serialized under its own
        /// name alongside FirmWarePath.
        /// </summary>
        [DataMember()]
        private string _firmWarePath;
        [DataMember()]
        public string FirmWarePath
        {
            get
            {
                return _firmWarePath;
            }
            set
            {
                _firmWarePath = value;
                NotifyPropertyChanged("FirmWarePath");
            }
        }

        [DataMember()]
        private bool _enabled;
        [DataMember()]
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                NotifyPropertyChanged("Enabled");
            }
        }

        [DataMember()]
        public string FirmWareFileName { get; set; }

        /// <summary>
        /// A public field, not a property, so assigning it raises no change notification.
        /// </summary>
        [DataMember()]
        public string FirmWareMD5;

        #endregion

        /// <summary>
        /// FirmWarePath goes through its setter, but no handler can be attached yet, so that
        /// notification reaches no one; Enabled starts as false.
        /// </summary>
        public DeviceObject(string deviceName, DeviceTypes deviceType, string firmWarePath, string currentVersion)
        {
            DeviceType = deviceType;
            DeviceName = deviceName;
            FirmWarePath = firmWarePath;
            CurrentVersion = currentVersion;
        }

        /// <summary>
        /// Конструктор для использования при создании архива
        /// </summary>
        /// <param name="deviceName">Отображаемое имя устройства</param>
        /// <param name="deviceType">Тип устройства из DeviceTypes</param>
        /// <param name="firmWarePath">Путь к файлу прошивки</param>
        /// <param name="currentVersion">Текущая версия прошивки</param>
        /// <param name="firmWareMD5">Cумма MD5 файла прошивки</param>
        public DeviceObject(string deviceName, DeviceTypes deviceType, string firmWarePath, string currentVersion, string firmWareMD5) : this(deviceName, deviceType, firmWarePath, currentVersion)
        {
            FirmWareMD5 = firmWareMD5;
        }
    }
}
