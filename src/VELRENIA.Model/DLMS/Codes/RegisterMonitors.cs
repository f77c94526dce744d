/*
 * The masks take the monitor number in group E through string.Format; for example, formatting
 * ThresholdsMask with 3 gives CID=21;LN=0.0.16.0.3.255;Att=2.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class RegisterMonitors
    {
        public const string ThresholdsMask = "CID=21;LN=0.0.16.0.{0}.255;Att=2";

        public const int HiThresholdIndex = 0;

        public const int LoThresholdIndex = 1;

        public const string MonitoredValueMask = "CID=21;LN=0.0.16.0.{0}.255;Att=3";

        public const string ActionsMask = "CID=21;LN=0.0.16.0.{0}.255;Att=4";

        /// <summary>
        /// Monitor counts: 10 for C05 and 35 for C04_07.
        /// </summary>
        public const int C05MonitorsCount = 10;
        public const int C04_07MonitorsCount = 35;
	}
}
