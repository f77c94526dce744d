/*
 * Address strings for the Ethernet settings object 0.0.128.6.0.255. Data is attribute 2 of class
 * 1. The other entries use CID=0 with attribute indexes 3 to 11, and Port1 to Port4 take 8 to 11.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class Ethernet
    {
        public const string Data            = "CID=1;LN=0.0.128.6.0.255;Att=2";
        public const string IPAddress       = "CID=0;LN=0.0.128.6.0.255;Att=3";
        public const string Activity        = "CID=0;LN=0.0.128.6.0.255;Att=4";
        public const string NetMask         = "CID=0;LN=0.0.128.6.0.255;Att=5";
        public const string DefaultGateway  = "CID=0;LN=0.0.128.6.0.255;Att=6";
        public const string IdleTimeout     = "CID=0;LN=0.0.128.6.0.255;Att=7";
        public const string Port1           = "CID=0;LN=0.0.128.6.0.255;Att=8";
        public const string Port2           = "CID=0;LN=0.0.128.6.0.255;Att=9";
        public const string Port3           = "CID=0;LN=0.0.128.6.0.255;Att=10";
        public const string Port4           = "CID=0;LN=0.0.128.6.0.255;Att=11";
    }
}
