/*
 * Event arguments carrying the mobile miner whose state changed, set once in the constructor.
 */
using System;

namespace Grid.DataMiner.Mobile
{
    public class MinerStateChangedArgs : EventArgs
    {
        public IMiner Miner { get; private set; }

        public MinerStateChangedArgs(IMiner miner)
        {
            Miner = miner;
        }
    }
}
