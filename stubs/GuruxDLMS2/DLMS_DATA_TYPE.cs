// Stand-in for the DLMS_DATA_TYPE enum of GuruxDLMS2, an outside DLMS library that no registry serves.
// 009's codecs use two spellings of it; both carry the IEC 62056-6-2 (COSEM) data-type tags.
namespace GuruxDLMS2
{
    public enum DLMS_DATA_TYPE : byte
    {
        None = 0, NONE = 0,
        Array = 1,
        Structure = 2, STRUCTURE = 2,
        Boolean = 3,
        BitString = 4,
        Int32 = 5, INT32 = 5,
        UInt32 = 6, UINT32 = 6,
        OctetString = 9, OCTET_STRING = 9,
        String = 10, STRING = 10,
        Int8 = 15, INT8 = 15,
        Int16 = 16, INT16 = 16,
        UInt8 = 17, UINT8 = 17,
        UInt16 = 18, UINT16 = 18,
        Int64 = 20, INT64 = 20,
        UInt64 = 21, UINT64 = 21,
        ENUM = 22,
        Float32 = 23,
        Float64 = 24,
        DateTime = 25,
        Date = 26,
        Time = 27
    }
}
