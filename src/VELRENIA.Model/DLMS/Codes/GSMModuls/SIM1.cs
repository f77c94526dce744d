namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	/// <summary>
	/// The first SIM slot's object, 5.6: Data, APN, User and Password.
	/// </summary>
	public static class SIM1
	{
		public const string Data = "CID=1;LN=0.0.128.5.6.255;Att=2";

		public const string APN = "CID=0;LN=0.0.128.5.6.255;Att=3";

		public const string User = "CID=0;LN=0.0.128.5.6.255;Att=4";

		public const string Password = "CID=0;LN=0.0.128.5.6.255;Att=5";
	}
}
