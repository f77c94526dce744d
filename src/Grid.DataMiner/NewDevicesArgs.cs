using System;
using System.Collections.Generic;

namespace Grid.DataMiner
{
    /// <summary>
    /// The device sequence is stored as given, so a lazy sequence is enumerated again by each
    /// reader.
    /// </summary>
    public class NewDevicesArgs : EventArgs
    {
        public IObjectBase Channel { get; private set; }
        public IEnumerable<IObjectBase> Devices { get; private set; }

        /// <summary>
        /// Конструктор события, описывающего появление на канале связи новых устройств
        /// </summary>
        /// <param name="channel">Канал связи, на котором найдены устройства</param>
        /// <param name="devices">Список устройств</param>
        public NewDevicesArgs(IObjectBase channel, IEnumerable<IObjectBase> devices)
        {
            Channel = channel;
            Devices = devices;
        }
    }
}
