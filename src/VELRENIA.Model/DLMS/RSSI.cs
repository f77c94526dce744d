/*
 * Byte signal strength where only the ends, 0 at -113 dBm and 31 at -51 dBm, and unknown (99) are
 * named.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum RSSI : byte
    {
        [Description("-113 dBm или меньше")]
        Minimum = 0,
        [Description("-51 dBm или больше")]
        Maximum = 31,
        [Description("неизвестно")]
        Unknown = 99,
    }
}
