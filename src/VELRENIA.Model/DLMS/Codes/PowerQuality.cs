/*
 * Address strings for power quality values and logs, all reading attribute 2. The deviations and
 * coefficients are class 1 objects with group C 128. The four logs are class 7 objects
 * 0.0.21.0.140 to 0.0.21.0.143.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    /// <summary>
    /// Методы обращения к свойствам объектов
    /// интерфейса DLMS (Приложение Г СТО 34.01-23.1-001-2013, стр 50
    /// </summary>
    public static class PowerQuality
    {
        public const string Frequency = "CID=1;LN=1.0.128.59.1.255;Att=2";

        public const string FrequencyDeviation = "CID=1;LN=1.0.128.60.1.255;Att=2";

        public const string UNegativeDeviation = "CID=1;LN=1.0.128.61.1.255;Att=2";

        /// <summary>
        /// Holds the same string as UNegativeDeviation, so both read the same object; Ub and Uc
        /// move group E to 2 and 3.
        /// </summary>
        public const string UaNegativeDeviation = "CID=1;LN=1.0.128.61.1.255;Att=2";

        public const string UbNegativeDeviation = "CID=1;LN=1.0.128.61.2.255;Att=2";

        public const string UcNegativeDeviation = "CID=1;LN=1.0.128.61.3.255;Att=2";

        public const string UPositiveDeviation = "CID=1;LN=1.0.128.62.1.255;Att=2";

        /// <summary>
        /// Holds the same string as UPositiveDeviation; Ub and Uc follow at group E 2 and 3.
        /// </summary>
        public const string UaPositiveDeviation = "CID=1;LN=1.0.128.62.1.255;Att=2";

        public const string UbPositiveDeviation = "CID=1;LN=1.0.128.62.2.255;Att=2";

        public const string UcPositiveDeviation = "CID=1;LN=1.0.128.62.3.255;Att=2";

        public const string USteadyDeviation = "CID=1;LN=1.0.128.63.1.255;Att=2";

        /// <summary>
        /// Holds the same string as USteadyDeviation; U1SteadyDeviation continues the series at
        /// group E 4.
        /// </summary>
        public const string UaSteadyDeviation = "CID=1;LN=1.0.128.63.1.255;Att=2";

        public const string UbSteadyDeviation = "CID=1;LN=1.0.128.63.2.255;Att=2";

        public const string UcSteadyDeviation = "CID=1;LN=1.0.128.63.3.255;Att=2";

        public const string U1SteadyDeviation = "CID=1;LN=1.0.128.63.4.255;Att=2";

        /// <summary>
        /// K0 and K2 share group D 64 and differ only in group E, 1 and 2.
        /// </summary>
        public const string K0 = "CID=1;LN=1.0.128.64.1.255;Att=2";

        public const string K2 = "CID=1;LN=1.0.128.64.2.255;Att=2";

        public const string ProlongedEventLog = "CID=7;LN=0.0.21.0.140.255;Att=2";

        public const string RandomEventLog = "CID=7;LN=0.0.21.0.141.255;Att=2";

        public const string ProlongedStatisticsLog = "CID=7;LN=0.0.21.0.142.255;Att=2";

        public const string RandomStatisticsLog = "CID=7;LN=0.0.21.0.143.255;Att=2";
    }
}
