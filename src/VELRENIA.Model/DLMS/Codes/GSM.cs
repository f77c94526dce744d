/*
 * Address strings for GSM values, all attribute 2 of class 1 objects on 0.0.128.5.x.255. Group
 * five is 0 for Activity and 8 to 12 for the rest.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class GSM
    {
        public const string SoftwareVersion = "CID=1;LN=0.0.128.5.9.255;Att=2";
        public const string Activity        = "CID=1;LN=0.0.128.5.0.255;Att=2";
        public const string IdleRestartTimeout = "CID=1;LN=0.0.128.5.8.255;Att=2";
        public const string SignalStatusData= "CID=1;LN=0.0.128.5.10.255;Att=2";
        public const string IPAddress       = "CID=1;LN=0.0.128.5.11.255;Att=2";
        public const string UpdateUrl       = "CID=1;LN=0.0.128.5.12.255;Att=2";
    }
}
