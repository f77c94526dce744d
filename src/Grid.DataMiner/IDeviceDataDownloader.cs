using System;
using System.Collections.Generic;
using Grid.Commands;
using Grid.Measures;
using Sandbox;

namespace Grid.DataMiner
{
    /// <summary>
    /// Unknown is 0, so an uninitialized status reads as Unknown.
    /// </summary>
    public enum DeviceDataDownloadStatus
    {
        Unknown = 0,
        Good,
        Bad,
        Excluded
    }

    /// <summary>
    /// Started is a poll still going on; the names after it are the same statuses under the names
    /// 005 uses.
    /// </summary>
    public enum DevicePollStatus
    {
        Unknown,
        Good,
        Bad,
        Chanceled,
        Started,

        NotStarted = Unknown,
        Completed = Good,
        Failure = Bad,
        TimeSyncError = Bad
    }

    /// <summary>
    /// A downloader is bound to one channel and reports its results through the events below.
    /// </summary>
    public interface IDeviceDataDownloader
    {
        IMiner Miner { get; set; }
        IMeteringsStorage MeteringsStorage { get; set; }
        IObjectBase Channel { get; set; }
        SandboxConnectionEx SandboxConnection { get; set; }
        ICommandManager CommandManager { get; set; }

        event EventHandler<DeviceStatusChangedArgs> DeviceStatusChanged;

        /// <summary>
        /// Возникает когда устройство закончило обработку
        /// </summary>
        event EventHandler<DevicePollCompletedArgs> DevicePollCompleted;

        /// <summary>
        /// Возникает когда устройство закончило запрос журнала событий
        /// </summary>
        event EventHandler<DevicePollCompletedArgs> EventPollCompleted;

        /// <summary>
        /// Возникает когда устройство закончило запрос профиля мощности
        /// </summary>
        event EventHandler<DevicePollCompletedArgs> ProfilePollCompleted;

        /// <summary>
        /// Возникает когда устройство закончило синхронизацию времени
        /// </summary>
        event EventHandler<DevicePollCompletedArgs> TimeSyncCompleted;

        /// <summary>
        /// Возникает когда изменился прогресс опроса устройства
        /// </summary>
        event EventHandler<DevicePollProgressChangedArgs> PollProgressChanged;

        /// <summary>
        /// Начинает опрос указанного устройства
        /// </summary>
        /// <param name="device"></param>
        void ProcessDevice(IObjectBase device);

        /// <summary>
        /// Начинает опрос указанных устройств в указанном порядке
        /// </summary>
        /// <param name="devices">Список устройств</param>
        void ProcessDevice(IEnumerable<IObjectBase> devices);

        /// <summary>
        /// Начинает опрос событий устройства
        /// </summary>
        /// <param name="device"></param>
        void ProcessDeviceEvents(IObjectBase device);

        /// <summary>
        /// Начинает опрос событий устройства
        /// </summary>
        /// <param name="device">Устройство</param>
        /// <param name="startTime">Начальная дата интервала опроса</param>
        /// <param name="endTime">Конечная дата интервала опроса</param>
        void ProcessDeviceEvents(IObjectBase device, DateTime startTime, DateTime endTime);

        /// <summary>
        /// Начинает опрос профиля мощности устройства
        /// </summary>
        /// <param name="device"></param>
        void ProcessDeviceProfiles(IObjectBase device);

        /// <summary>
        /// Начинает опрос профиля мощности устройства
        /// </summary>
        /// <param name="device"></param>
        /// <param name="interval"></param>
        void ProcessDeviceProfiles(IObjectBase device, IntervalType interval);

        /// <summary>
        /// Начинает опрос профиля мощности устройства
        /// </summary>
        /// <param name="device"></param>
        /// <param name="interval"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        void ProcessDeviceProfiles(IObjectBase device, IntervalType interval, DateTime startTime, DateTime endTime);

        /// <summary>
        /// Начинает синхронизацию сетевого времени устройства
        /// </summary>
        /// <param name="device"></param>
        void ProcessDeviceTimeSync(IObjectBase device);

        /// <summary>
        /// Полностью останавливает опрос и запрещает добавление новых устройств
        /// </summary>
        void Stop();

        /// <summary>
        /// получает список устройств с определённым статусом опроса.
        /// </summary>
        /// <param name="status">Статус, по которому будет производится выборка</param>
        /// <returns></returns>
        IEnumerable<IObjectBase> GetDeviceWithStatus(DeviceDataDownloadStatus status);

        // Останавливает опрос конечного прибора
        void CancelDownload(IObjectBase meter);

        // Получить текущий прогресс для прибора учета
        double GetProgressForMeter(IObjectBase agent);

        /// <summary>
        /// Попытка выяснить статус определённого устройства
        /// </summary>
        /// <param name="device">Устройство</param>
        /// <returns>Результат выполнения</returns>
        CommandResult CheckDeviceStatus(IObjectBase device);

        /// <summary>
        /// Попытка выяснить статус определённых устройств
        /// </summary>
        /// <param name="devices">Устройство</param>
        /// <returns>Перечисление результатов выполнения</returns>
        IDictionary<IObjectBase, CommandResult> CheckDevicesStatus(IEnumerable<IObjectBase> devices);
    }

} // Grid.DataMiner
