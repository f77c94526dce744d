/*
 * Schedule object addresses plus a CRC. Entries and InsertMtd hold the same string, so as keys
 * they are one.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class LightMgrSchedule
    {
        public const string Entries         = "CID=10;LN=0.0.13.0.128.255;Att=2";
        public const string InsertMtd       = "CID=10;LN=0.0.13.0.128.255;Att=2";
        public const string DeleteMtd       = "CID=10;LN=0.0.13.0.128.255;Att=3";
        public const string Crc             = "CID=1;LN=1.0.0.128.210.255;Att=2";
    }
}
