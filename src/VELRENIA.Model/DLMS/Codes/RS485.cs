/*
 * Attributes 2 to 8 of class 23 object 0.0.22.0.1.255, the IEC HDLC setup class in DLMS, from
 * speed and window sizes to timeouts.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class RS485
    {
        public const string CommSpeed = "CID=23;LN=0.0.22.0.1.255;Att=2";

        public const string WindowSizeTransmit = "CID=23;LN=0.0.22.0.1.255;Att=3";

        public const string WindowSizeReceive = "CID=23;LN=0.0.22.0.1.255;Att=4";

        public const string MaxInfoFieldLengthTransmit = "CID=23;LN=0.0.22.0.1.255;Att=5";

        public const string MaxInfoFieldLengthReceive = "CID=23;LN=0.0.22.0.1.255;Att=6";

        public const string InterOctetTimeOut = "CID=23;LN=0.0.22.0.1.255;Att=7";

        public const string InactivityTimeOut = "CID=23;LN=0.0.22.0.1.255;Att=8";

        /// <summary>
        /// Config reads a separate class 1 object, not the HDLC setup.
        /// </summary>
        public const string Config = "CID=1;LN=0.0.128.7.1.255;Att=2";
    }
}
