/*
 * Contract for a disposable scanner on one channel: StartScanning begins work, results arrive
 * through the two events, and NetMaps holds parsed maps keyed by object.
 */
using System;
using System.Collections.Generic;

namespace Grid.DataMiner
{
    public interface IDeviceScanner : IDisposable
    {
        Dictionary<IObjectBase, NetMap> NetMaps { get; set; }
        IObjectBase Channel { get; set; }
        void StartScanning();

        event EventHandler<NewDevicesArgs> NewDevicesDetected;
        event EventHandler<NewNetmapProcessedArgs> NewNetmapProcessed;
    }
}
