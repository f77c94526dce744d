/*
 * Memory area selector and parameter codes, sent as single bytes in display configuration read and
 * write frames.
 */
namespace VELRENIA.RCD.Model
{
    public enum MemoryPlace : byte
    {
        Ram = 0,
        Fram = 1
    }

    public enum ConfigParameter : byte
    {
        DisplayAddress = 0x61,
        MeterAddress_01 = 0x62,
        MeterAddress_02 = 0x63,
        UpdatePeriod = 0x21,
        SleepTimeout = 0x22,
        YearOfManufacture = 0x23,
    }
}
