/*
 * Address strings for objects 0.0.128.0.0.255 and 0.0.128.0.1.255. Activity and Modul hold the
 * same string, as do RestartOnIdleTimeout and Timeout, so each pair reads one attribute.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class PLC
    {
        public const string Data = "CID=1;LN=0.0.128.0.0.255;Att=2";

        public const string Activity = "CID=0;LN=0.0.128.0.1.255;Att=5";

        public const string RestartOnIdleTimeout = "CID=0;LN=0.0.128.0.1.255;Att=6";

        public const string Modul = "CID=0;LN=0.0.128.0.1.255;Att=5";

        public const string NetSize = "CID=0;LN=0.0.128.0.1.255;Att=3";

		public const string NetKey = "CID=0;LN=0.0.128.0.1.255;Att=4";

		public const string Mode = "CID=0;LN=0.0.128.0.1.255;Att=2";

        public const string Timeout = "CID=0;LN=0.0.128.0.1.255;Att=6";

        /// <summary>
        /// Same logical name and attribute as Mode, but with class 1 instead of 0.
        /// </summary>
        public const string SoftwareVersion = "CID=1;LN=0.0.128.0.1.255;Att=2";
    }
}
