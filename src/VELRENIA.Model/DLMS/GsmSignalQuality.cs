/*
 * Byte-sized signal quality levels whose descriptions give percentage ranges that double at each
 * step, from 0.2–0.4 for Level1 up to above 12.8 for Maximum (7). The value 99 means unknown.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum GsmSignalQuality : byte
    {
        [Description("меньше 0,2%")]   Minimum   = 0,
        [Description("от 0,2% до 0,4%")]        Level1   = 1,
        [Description("от 0,4% до 0,8%")]        Level2   = 2,
        [Description("от 0,8% до 1,6%")]        Level3   = 3,
        [Description("от 1,6% до 3,2%")]        Level4   = 4,
        [Description("от 3,2% до 6,4%")]        Level5   = 5,
        [Description("от 6,4% до 12,8%")]       Level6   = 6,
        [Description("более 12,8%")]            Maximum  = 7,
        [Description("неизвестно")]             Unknown  = 99,
    }
}
