namespace VELRENIA.Model.DLMS.Codes
{
	/// <summary>
	/// Same layout as RelayA, on object 0.0.128.2.2.255, with group E set to 2.
	/// </summary>
	public static class RelayC
	{
		public const string OutputState = "CID=70;LN=0.0.128.2.2.255;Att=2";

		public const string ControlState = "CID=70;LN=0.0.128.2.2.255;Att=3";

		public const string ControlMode = "CID=70;LN=0.0.128.2.2.255;Att=4";
	}
}
