/*
 * Two-value byte order setting: LoHi is stored as 0 and HiLo as 1.
 */
namespace VELRENIA.Model.DLMS
{
    public enum ByteOrder
    {
        LoHi = 0,    
        HiLo = 1,    
    }
}
