/*
 * Keeps one update package's version, host machine name and device collection, and drives its
 * saving and checking. Devices and version can be restored from stored data through
 * SerializeHelper. PackageSave writes the XML description and builds the archive through
 * TarGzWorker. PackageVerefy extracts an archive into the temporary area, reads and MD5-checks its
 * XML, and only then copies it into this object. Errors of the PackageSaveException and
 * PackageGetException families are shown in a Windows Forms message box instead of being rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace UpdateManager.Core
{
    /// <summary>
    /// Класс хранения устройств и обноления
    /// </summary>
    public class Package : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName = "")
        {
            if (null != PropertyChanged)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Поля и свойства

        /// <summary>
        /// Starts as an empty collection, so Devices is not null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<DeviceObject> _devices = new ObservableCollection<DeviceObject>();
        public ObservableCollection<DeviceObject> Devices
        {
            get
            {
                return _devices;
            }
            // Replacing the whole collection raises PropertyChanged; adding or removing items does
            // not, as the collection reports those itself.
            set
            {
                _devices = value;
                NotifyPropertyChanged("Devices");
            }
        }

        /// <summary>
        /// Default until a version is set; GetSavedVersion falls back to the shorter form "0.0.0"
        /// instead.
        /// </summary>
        private string _packageVersion = "00.00.00";
        public string PackageVersion
        {
            get
            {
                return _packageVersion;
            }
            set
            {
                _packageVersion = value;
                NotifyPropertyChanged("PackageVersion");
            }
        }

        /// <summary>
        /// Captured once when the object is created; CheckHost refreshes it.
        /// </summary>
        private string _host = System.Environment.MachineName;
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
                NotifyPropertyChanged("Host");
            }
        }


        #endregion

        /// <summary>
        /// Запись системного имени в хост пакета
        /// </summary>
        /// <returns></returns>
        public string CheckHost()
        {
            Host = Environment.MachineName;
            return Host;
        }

        public Package(string version)
        {
            PackageVersion = version;
            
        }

        public Package()
        {

        }
        public Package(string version, ObservableCollection<DeviceObject> devices)
        {
            PackageVersion = version;
            Devices = devices;
        }

        public string GetSavedVersion()
        {
            // A value stored under the "Version" key wins; when nothing is stored, the version is
            // reset to "0.0.0" and that string is returned.
            string savedVersion = SerializeHelper.ReadData<string>("Version");
            if (savedVersion != null)
            {
                PackageVersion = savedVersion;
                return savedVersion;
            }
            PackageVersion = "0.0.0";
            return "0.0.0";
        }

        /// <summary>
        /// Чтение данных об устройствах из файла
        /// </summary>
        public void InitDevices()
        {
            // Three outcomes: no stored data builds a fresh list, a non-empty stored list replaces
            // Devices, and an empty stored list leaves Devices as it was.
            var savedDevices = SerializeHelper.ReadData<ObservableCollection<DeviceObject>>("SavedDevices");
            if (savedDevices == null)
            {
                savedDevices = new ObservableCollection<DeviceObject>();
                // One default entry per DeviceTypes member except DtUnknownDevice, named by its
                // description, with an empty firmware path and version "00.00.00"; an enum of four
                // members including DtUnknownDevice yields three entries.
                foreach (var deviceType in Enum.GetValues(typeof(DeviceTypes)))
                {
                    if ((DeviceTypes)deviceType != DeviceTypes.DtUnknownDevice)
                    {
                        savedDevices.Add(new DeviceObject(
                            GetEnumDescription((DeviceTypes)deviceType),
                            (DeviceTypes)deviceType,
                            string.Empty,
                            "00.00.00"));
                    }
                }
                Devices = savedDevices;
            }
            else
            {
                if (savedDevices.Count != 0)
                {
                    Devices = savedDevices;
                }
            }
        }

        /// <summary>
        /// Функция получения строки описания для перечисления
        /// </summary>
        /// <param name="value">Перечисляемый тип</param>
        /// <returns>Строковое описание</returns>
        public static string GetEnumDescription(Enum value)
        {
            // Finds the enum member by its name through reflection, so value must be a single
            // named member of its enum; a combined or undefined value has no matching field.
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            // The first DescriptionAttribute wins; without one, the member name itself is
            // returned.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Функция создания, сохранения, и шифрования пакета обновления
        /// </summary>
        public void PackageSave()
        {
            // Logging comes before any work, so an attempt is recorded even when it fails.
            Logger.AddStartString(this);
                try
                {
                    // Steps run in this order: the XML description is written, then the archive is
                    // built from Devices and PackageVersion, then the finished package is taken
                    // from the temporary area.
                    XMLdeviceParser.WriteXML(this);
                    TarGzWorker.PackageCreateFromCollection(Devices, PackageVersion);
                    TarGzWorker.PackageGetFromTemp(PackageVersion);
                }
                catch (PackageSaveException exeption)
                {
                    MessageBox.Show("Ошибка создания пакета: " + exeption.Message);
                    TarGzWorker.CleanTemp();
                }
            // Runs both on success and after a handled error, so in the error case the temporary
            // area is cleaned twice.
            TarGzWorker.CleanTemp();
        }

        /// <summary>
        /// Фунцкия проверки и записи в объект пакета информации из файла xml
        /// </summary>
        /// <returns>Состояние процесса</returns>
        public bool PackageVerefy()
        {
            // Each stage must succeed in turn: extraction into the temporary area, reading the
            // XML, then the MD5 check of the devices; only then is this object filled from the
            // XML. A failing stage returns false without cleaning the temporary area, which is
            // cleaned only when a PackageGetException is caught.
            try
            {
                if(TarGzWorker.PackageGetToTemp())
                {
                    var doc = XMLdeviceParser.ReadXML();
                    if(doc != null)
                    {
                        if (XMLdeviceParser.DevicesMd5Check(doc))
                        {
                            XMLdeviceParser.GetPackageFromXml(doc, this);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
            catch (PackageGetException exeption)
            {
                MessageBox.Show("Ошибка проверки пакета: " + exeption.Message);
                TarGzWorker.CleanTemp();
                return false;
            }
        }

        /// <summary>
        /// Фунцкия проверки и записи в объект пакета информации из файла xml
        /// </summary>
        /// <returns>Состояние процесса</returns>
        public bool PackageVerefy(string packPath)
        {
            try
            {
                // Same stages as the parameterless overload, but reading from the given path; an
                // empty path returns false at once, while null is not equal to string.Empty and is
                // passed on.
                if(packPath !=string.Empty)
                {
                    if (TarGzWorker.PackageGetToTemp(packPath))
                    {
                        var doc = XMLdeviceParser.ReadXML();
                        if (doc != null)
                        {
                            if (XMLdeviceParser.DevicesMd5Check(doc))
                            {
                                XMLdeviceParser.GetPackageFromXml(doc, this);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (PackageGetException exeption)
            {
                MessageBox.Show("Ошибка проверки пакета: " + exeption.Message);
                TarGzWorker.CleanTemp();
                return false;
            }
        }

        /// <summary>
        /// Получение номера устройства по его описанию
        /// </summary>
        /// <param name="desc">Описание устройства</param>
        /// <returns>Тип устройства</returns>
        public static DeviceTypes GetDeviceTypeByDesc(string desc)
        {
            // Linear search in enum order: the first member whose description equals desc wins,
            // and no match gives DtUnknownDevice, so desc must match exactly, case included.
            foreach (var deviceType in Enum.GetValues(typeof(DeviceTypes)))
            {
                if (Package.GetEnumDescription((DeviceTypes)deviceType) == desc)
                {
                    return (DeviceTypes)deviceType;
                }
            }
            return DeviceTypes.DtUnknownDevice;
        }

        /// <summary>
        /// Функция получения пути к файлу прошивки устройства по типу
        /// </summary>
        /// <param name="deviceType">Тип устройства</param>
        /// <returns>Путь к файлу прошивки</returns>
        public string GetDeviceFirmWarePathByType(DeviceTypes deviceType)
        {
            // Returns the path of the first device of that type; null when no device matches, and
            // also when that device's path is null.
            foreach (var device in Devices.Where(device => device.DeviceType == deviceType))
            {
                return device.FirmWarePath;
            }
            return null;
        }

        /// <summary>
        /// Функиця получения пути к файлу прошивки устройства по сичловому значению типа устройства
        /// <param name="defNumber">Цифровое значение типа устройства</param>
        /// <returns>Путь к файлу прошивки устройства</returns>
        /// </summary>
        public string GetDeviceFirmWarePathByDef(int defNumber)
        {
            // Works like the lookup by type but compares the underlying integer, so defNumber 2
            // matches a device whose DeviceType casts to 2; no match gives null.
            foreach (var device in Devices.Where(device => (int)device.DeviceType == defNumber))
            {
                return device.FirmWarePath;
            }
            return null;
        }
    }
}
