namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	/// <summary>
	/// Same layout as SIM1, with group E set to 7.
	/// </summary>
	public static class SIM2
	{
		public const string Data = "CID=1;LN=0.0.128.5.7.255;Att=2";

		public const string APN = "CID=0;LN=0.0.128.5.7.255;Att=3";

		public const string User = "CID=0;LN=0.0.128.5.7.255;Att=4";

		public const string Password = "CID=0;LN=0.0.128.5.7.255;Att=5";
	}
}
