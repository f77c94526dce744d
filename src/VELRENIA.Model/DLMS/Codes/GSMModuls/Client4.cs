/*
 * Address strings laid out like Client1, with group E of the logical name set to 4
 * (0.0.128.5.4.255); Data uses class 1, the others class 0.
 */
namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	public static class Client4
	{
		public const string Data = "CID=1;LN=0.0.128.5.4.255;Att=2";

		public const string IPAddress = "CID=0;LN=0.0.128.5.4.255;Att=3";

		public const string TCPPort = "CID=0;LN=0.0.128.5.4.255;Att=4";

		public const string ConnectMode = "CID=0;LN=0.0.128.5.4.255;Att=5";

		public const string PhoneNumber = "CID=0;LN=0.0.128.5.4.255;Att=6";

		public const string ConnectionDelay = "CID=0;LN=0.0.128.5.4.255;Att=7";
	}
}
