/*
 * Sort orders for profile values, numbered from 1, so the default enum value 0 matches no member.
 * Lagrest is described as descending and Smallest as ascending.
 */
using System.ComponentModel;

namespace VELRENIA.Model.DLMS
{
    public enum ProfileSortMethod
    {
        [Description("FIFO")]
        Fifo            = 1,
        [Description("LIFO")]
        Lifo            = 2,
        [Description("По убыванию")]
        Lagrest         = 3,
        [Description("По возрастанию")]
        Smallest        = 4,
        [Description("Ближе к нулю")]
        NearestToZero   = 5,
        [Description("Дальше от нуля")]
        FarestFromZero  = 6
    }
}
