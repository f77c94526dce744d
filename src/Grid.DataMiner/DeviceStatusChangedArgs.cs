using System;

namespace Grid.DataMiner
{
    /// <summary>
    /// Параметры события изменения состояния устройства
    /// </summary>
    public class DeviceStatusChangedArgs : EventArgs
    {
        public IObjectBase Device;
        public DeviceDataDownloadStatus Status;
        public DeviceDataDownloadStatus OldStatus;
    }
}
