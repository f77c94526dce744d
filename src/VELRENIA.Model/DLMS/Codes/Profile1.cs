// ReSharper disable once CheckNamespace
namespace VELRENIA.Model.DLMS.Codes
{
	/// <summary>
	/// Attributes of class 7 objects 1.0.99.1.E.255: the phase entries use E = 1 to 3, and the
	/// remaining entries use E = 0.
	/// </summary>
	public static class Profile1
	{
		public const string CapturePeriodPhaseA = "CID=7;LN=1.0.99.1.1.255;Att=4";

		public const string CapturePeriodPhaseB = "CID=7;LN=1.0.99.1.2.255;Att=4";

		public const string CapturePeriodPhaseC = "CID=7;LN=1.0.99.1.3.255;Att=4";

        public const string CapturePeriod = "CID=7;LN=1.0.99.1.0.255;Att=4";

        /// <summary>
        /// Only the E = 0 object has entries for attributes 5, 7 and 8.
        /// </summary>
        public const string SortMethod = "CID=7;LN=1.0.99.1.0.255;Att=5";

		public const string EntriesInUse = "CID=7;LN=1.0.99.1.0.255;Att=7";

		public const string ProfileEntries = "CID=7;LN=1.0.99.1.0.255;Att=8";
	}
}
