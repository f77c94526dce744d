/*
 * Attribute addresses on the clock object 0.0.1.0.0.255. Data, DstBegin and DstEnd are the keys
 * VelreniaPropertyFactory maps to its date-time parser. The CID=0 entries use attribute indexes 10
 * to 12 on the same logical name.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class Clock
    {
        public const string Data                = "CID=8;LN=0.0.1.0.0.255;Att=2";
        public const string TimeZone            = "CID=8;LN=0.0.1.0.0.255;Att=3";
        public const string DstBegin            = "CID=8;LN=0.0.1.0.0.255;Att=5";
        public const string DstEnd              = "CID=8;LN=0.0.1.0.0.255;Att=6";
        public const string DstDeviation        = "CID=8;LN=0.0.1.0.0.255;Att=7";
        public const string DstEnabled          = "CID=8;LN=0.0.1.0.0.255;Att=8";
        public const string ClockBase           = "CID=8;LN=0.0.1.0.0.255;Att=9";
        public const string Time                = "CID=0;LN=0.0.1.0.0.255;Att=10";
        public const string TimeDeviation       = "CID=0;LN=0.0.1.0.0.255;Att=11";
        public const string TimeWinter          = "CID=0;LN=0.0.1.0.0.255;Att=12";
    }
}
