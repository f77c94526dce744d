namespace VELRENIA.Model.DLMS.Codes
{
	/// <summary>
	/// The same three class 70 attributes, on object 0.0.96.3.10.255, which RelayManagement also
	/// addresses.
	/// </summary>
	public static class RelayABC
	{
		public const string OutputState = "CID=70;LN=0.0.96.3.10.255;Att=2";

		public const string ControlState = "CID=70;LN=0.0.96.3.10.255;Att=3";

		public const string ControlMode = "CID=70;LN=0.0.96.3.10.255;Att=4";
	}
}
