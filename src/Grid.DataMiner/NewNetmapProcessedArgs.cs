/*
 * Event arguments pairing a channel with the NetMap parsed for it, the type of IDeviceScanner's
 * NewNetmapProcessed event.
 */
using System;

namespace Grid.DataMiner
{
    public class NewNetmapProcessedArgs : EventArgs
    {
        public IObjectBase Channel { get; private set; }
        public NetMap NetMap { get; private set; }

        public NewNetmapProcessedArgs(IObjectBase channel, NetMap netmap)
        {
            Channel = channel;
            NetMap = netmap;
        }
    }
}
