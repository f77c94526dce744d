/*
 * Address strings for measured values, each giving a class, a logical name and attribute 2, plus
 * two bare attribute numbers. Instant power uses class 3 and peak power uses class 4. The phase
 * variants change group C from 1 to 21, 41 and 61 for a, b and c.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class Measures
    {
        public const string Time = "CID=1;LN=1.0.0.9.1.255;Att=2";

		public const string Date = "CID=1;LN=1.0.0.9.2.255;Att=2";
    
        public const string MagneticField = "CID=1;LN=0.0.96.8.128.255;Att=2";

        public const string IntensityMagneticField = "CID=3;LN=0.0.128.9.15.255;Att=2";

        public const string SummaryMagneticFlow = "CID=3;LN=0.0.96.9.13.255;Att=2";

        public const string MagneticFlowX = "CID=3;LN=0.0.96.9.10.255;Att=2";

        public const string MagneticFlowY = "CID=3;LN=0.0.96.9.11.255;Att=2";

        public const string MagneticFlowZ = "CID=3;LN=0.0.96.9.12.255;Att=2";

        public const string PowerPEInstant = "CID=3;LN=1.0.1.7.0.255;Att=2";

        public const string PowerPEaInstant = "CID=3;LN=1.0.21.7.0.255;Att=2";

        public const string PowerPEbInstant = "CID=3;LN=1.0.41.7.0.255;Att=2";

        public const string PowerPEcInstant = "CID=3;LN=1.0.61.7.0.255;Att=2";

        public const string PowerPEPeak = "CID=4;LN=1.0.1.6.0.255;Att=2";

        public const string PowerPEaPeak = "CID=4;LN=1.0.21.6.0.255;Att=2";

        public const string PowerPEbPeak = "CID=4;LN=1.0.41.6.0.255;Att=2";

        public const string PowerPEcPeak = "CID=4;LN=1.0.61.6.0.255;Att=2";

		/// <summary>
		/// The T1 to T4 peaks keep group C at 1 and set group E to 1, 2, 3 and 4 in turn.
		/// </summary>
		public const string PowerPEPeakT1 = "CID=4;LN=1.0.1.6.1.255;Att=2";

		public const string PowerPEPeakT2 = "CID=4;LN=1.0.1.6.2.255;Att=2";

		public const string PowerPEPeakT3 = "CID=4;LN=1.0.1.6.3.255;Att=2";

		public const string PowerPEPeakT4 = "CID=4;LN=1.0.1.6.4.255;Att=2";


		/// <summary>
		/// Bare attribute numbers, with no class or logical name attached.
		/// </summary>
		public const int DotPositionAttribute = 3;

		public const int DataTypeAttribute = 255;
    }
}
