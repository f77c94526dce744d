/*
 * Keeps five PLC settings properties and the OFFLINE_COUNTERS byte blob in step in both
 * directions. AddProperty subscribes each added property of those types. A change to a setting
 * rebuilds the blob through BuildData, and a change to the blob re-reads the settings through
 * ParseData. Neither method acts until all six properties exist. Two flags, guarded by a lock on
 * the instance, stop one method's Set calls from setting off the other through the Changed events.
 */
using System;
using Grid;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model
{
    public class PLCObject : Object
    {
        public PLCObject(ISyncFactory sync, int id, int handle, IObjectDefinition definition, Source source)
            : base(sync, id, handle, definition, source)
        {

        }

        /// <summary>
        /// Each added property triggers a BuildData attempt, so the blob is first built as soon as
        /// the last of the six arrives, in any order.
        /// </summary>
        public override IPropertyBase AddProperty(IPropertyBase Property)
        {
            IPropertyBase result = base.AddProperty(Property);

            switch (result.Definition.Type)
            {
                case PropertyType.PLC_MODE:
                case PropertyType.PLC_NETWORK_SIZE:
                case PropertyType.PLC_KEY:
                case PropertyType.PHY_CONTROL:
                case PropertyType.IDLE_RESTART_TIMEOUT:
                    result.Changed += property_ValueChanged;
                    break;

                case PropertyType.OFFLINE_COUNTERS:
                    result.Changed += data_ValueChanged;
                    break;
            }

            BuildData();
            return result;
        }

        /// <summary>
        /// blockBuildData is raised while ParseData runs and blockParseData while BuildData runs;
        /// both are read and written only inside lock (this).
        /// </summary>
        private bool blockBuildData, blockParseData;

        private void data_ValueChanged(object sender, PropertyBaseChangedEventArg e)
        {
            ParseData();
        }

        private void property_ValueChanged(object sender, PropertyBaseChangedEventArg e)
        {
            BuildData();
        }

        /// <summary>
        /// Частный случай построения данных для одного объекта
        /// </summary>
        private void BuildData()
        {
            lock (this)
            {
                if (blockBuildData)
                    return;
                // Raised before the Set of OFFLINE_COUNTERS below, whose Changed event calls
                // ParseData; that call sees the flag and returns without writing the settings
                // back.
                blockParseData = true;
            }

            // Any exception here is swallowed, so the lock block that clears the flag still runs
            // and the blob keeps its previous value.
            try
            {
                if (this[PropertyType.PLC_MODE] != null &&
                    this[PropertyType.PLC_NETWORK_SIZE] != null &&
                    this[PropertyType.PLC_KEY] != null &&
                    this[PropertyType.PHY_CONTROL] != null &&
                    this[PropertyType.IDLE_RESTART_TIMEOUT] != null &&
                    this[PropertyType.OFFLINE_COUNTERS] != null)
                {
                    DLMS.PLC plc = new DLMS.PLC();

                    plc.Mode = this.Get(PropertyType.PLC_MODE, (byte)0);
                    plc.NetSize = this.Get(PropertyType.PLC_NETWORK_SIZE, (ushort)0);
                    plc.ModemControl = this.Get(PropertyType.PHY_CONTROL, (byte)0);
                    // Hours become seconds, e.g. 2 becomes 7200; the UInt16 cast keeps only the
                    // low 16 bits, so 18 hours (64800) fits but 19 hours (68400) becomes 2864.
                    plc.IdleRestartTimeout = (UInt16)(this.Get(PropertyType.IDLE_RESTART_TIMEOUT, (ushort)0) * 60 * 60);

                    // An 8-byte array is the fallback; the bytes are copied so plc.Key does not
                    // share the property's array.
                    byte[] key = this.Get(PropertyType.PLC_KEY, new byte[8]);
                    plc.Key.Bytes = new byte[key.Length];
                    key.CopyTo(plc.Key.Bytes, 0);

                    this.Set(PropertyType.OFFLINE_COUNTERS, plc.SerializeWithType<DLMS.PLC>());
                }
            }
            catch
            {
            }

            lock (this)
            {
                blockParseData = false;
            }
        }

        private void ParseData()
        {
            lock (this)
            {
                if (blockParseData)
                    return;
                // Raised before the five Set calls below, so the BuildData calls their Changed
                // events fire return early.
                blockBuildData = true;
            }

            try
            {
                if (this[PropertyType.PLC_MODE] != null &&
                    this[PropertyType.PLC_NETWORK_SIZE] != null &&
                    this[PropertyType.PLC_KEY] != null &&
                    this[PropertyType.PHY_CONTROL] != null &&
                    this[PropertyType.IDLE_RESTART_TIMEOUT] != null &&
                    this[PropertyType.OFFLINE_COUNTERS] != null)
                {
                    DLMS.PLC plc = new DLMS.PLC();

                    byte[] data = this.Get(PropertyType.OFFLINE_COUNTERS, new byte[] { });

                    // If Deserialize throws, the catch skips every Set below and the settings keep
                    // their values.
                    plc.Deserialize(data, 0);

                    this.Set(PropertyType.PLC_MODE, plc.Mode);
                    this.Set(PropertyType.PLC_NETWORK_SIZE, plc.NetSize);
                    this.Set(PropertyType.PHY_CONTROL, plc.ModemControl);
                    // Integer division: 5400 s reads back as 1 hour, and a later rebuild writes
                    // 3600.
                    this.Set(PropertyType.IDLE_RESTART_TIMEOUT, plc.IdleRestartTimeout / 3600);
                    this.Set(PropertyType.PLC_KEY, plc.Key.Bytes);
                }
            }
            catch
            {
            }

            lock (this)
            {
                blockBuildData = false;
            }
        }
    }
}
