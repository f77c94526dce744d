namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	/// <summary>
	/// APN uses the 5.7 object while Data, User and Password use 5.6.
	/// </summary>
	public static class SIM1
	{
		public const string Data = "CID=1;LN=0.0.128.5.6.255;Att=2";

		public const string APN = "CID=0;LN=0.0.128.5.7.255;Att=3";

		public const string User = "CID=0;LN=0.0.128.5.6.255;Att=4";

		public const string Password = "CID=0;LN=0.0.128.5.6.255;Att=5";
	}
}
