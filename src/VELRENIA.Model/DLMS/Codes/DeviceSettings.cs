/*
 * Address strings for device configuration and identity values, each naming a DLMS class id, a
 * six-group logical name and an attribute index. Most are attribute 2 of class 1 objects. The
 * exceptions are CurrentTarif (class 6, attribute 4), NetAddress (class 23, attribute 9), the
 * three nominal ratings (class 3) and the five display loops (class 7, attribute 3).
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class DeviceSettings
    {
        public const string CurrentTarif        = "CID=6;LN=0.0.14.0.0.255;Att=4";
        public const string TSRebouncingTime    = "CID=1;LN=0.0.96.10.128.255;Att=2";
        public const string PhaseForOutputAndLED= "CID=1;LN=1.0.128.1.3.255;Att=2";
        public const string SchemeInclusion     = "CID=1;LN=0.0.96.50.0.255;Att=2";
        public const string ObjectName          = "CID=1;LN=0.0.96.1.1.255;Att=2";
        public const string LogicalName         = "CID=1;LN=0.0.42.0.0.255;Att=2";
        public const string SerialNumber        = "CID=1;LN=0.0.96.1.0.255;Att=2";
        public const string NetAddress          = "CID=23;LN=0.0.22.0.0.255;Att=9";
        public const string SoftwareVersion     = "CID=1;LN=1.0.0.2.0.255;Att=2";
        public const string DateVerification    = "CID=1;LN=0.0.96.2.5.255;Att=2";
        public const string ProductionCode      = "CID=1;LN=1.0.0.2.128.255;Att=2";
        /// <summary>
        /// UNom, INom and IMax sit on 1.0.0.6.x.255, with group five set to 0, 1 and 3.
        /// </summary>
        public const string UNom                = "CID=3;LN=1.0.0.6.0.255;Att=2";
        public const string INom                = "CID=3;LN=1.0.0.6.1.255;Att=2";
        public const string IMax                = "CID=3;LN=1.0.0.6.3.255;Att=2";
        public const string MeterConst          = "CID=1;LN=1.0.0.3.0.255;Att=2";
        public const string AveragingTimeOfPower= "CID=1;LN=1.0.0.8.0.255;Att=2";
        public const string AveragingTimeOfUI   = "CID=1;LN=1.0.0.8.2.255;Att=2";
        public const string MeteringChannel_S05 = "CID=1;LN=1.0.128.1.1.255;Att=2";
        public const string TypeEnergyLED       = "CID=1;LN=1.0.128.1.2.255;Att=2";
        public const string ModuloAccount       = "CID=1;LN=0.0.128.9.20.255;Att=2";
        /// <summary>
        /// Each coefficient pair keeps its numerator and denominator three apart in group five: 2
        /// and 5 for current, 3 and 6 for voltage.
        /// </summary>
        public const string ICoeffNum           = "CID=1;LN=1.0.0.4.2.255;Att=2";
        public const string ICoeffDenom         = "CID=1;LN=1.0.0.4.5.255;Att=2";
        public const string UCoeffNum           = "CID=1;LN=1.0.0.4.3.255;Att=2";
        public const string UCoeffDenom         = "CID=1;LN=1.0.0.4.6.255;Att=2";
        /// <summary>
        /// Mode and TimeMode differ only in the first group, 1 versus 0. Mode also heads the
        /// 1.0.128.1.x series, which MeteringChannel_S05, TypeEnergyLED, PhaseForOutputAndLED and
        /// SignalWrongPhasing fill as 1 to 4.
        /// </summary>
        public const string Mode                = "CID=1;LN=1.0.128.1.0.255;Att=2";
        public const string TimeMode            = "CID=1;LN=0.0.128.1.0.255;Att=2";
        /// <summary>
        /// The display loops share class 7, attribute 3 and differ only in group five: 1 for auto,
        /// 2 for manual, then 6, 7 and 8 for A, B and C.
        /// </summary>
        public const string AutoDisplayLoop     = "CID=7;LN=0.0.21.0.1.255;Att=3";
        public const string ManualDisplayLoop   = "CID=7;LN=0.0.21.0.2.255;Att=3";
        public const string ManualDisplayALoop  = "CID=7;LN=0.0.21.0.6.255;Att=3";
        public const string ManualDisplayBLoop  = "CID=7;LN=0.0.21.0.7.255;Att=3";
        public const string ManualDisplayCLoop  = "CID=7;LN=0.0.21.0.8.255;Att=3";
        public const string SignalWrongPhasing  = "CID=1;LN=1.0.128.1.4.255;Att=2";
    }
}
