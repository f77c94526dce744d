namespace VELRENIA.Model.DLMS.Codes
{
	/// <summary>
	/// Class 70 object 0.0.128.2.0.255, attributes 2 to 4: output state, control state and control
	/// mode.
	/// </summary>
	public static class RelayA
	{
		public const string OutputState = "CID=70;LN=0.0.128.2.0.255;Att=2";

		public const string ControlState = "CID=70;LN=0.0.128.2.0.255;Att=3";

		public const string ControlMode = "CID=70;LN=0.0.128.2.0.255;Att=4";
	}
}
