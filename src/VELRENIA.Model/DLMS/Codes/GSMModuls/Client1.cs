// ReSharper disable once CheckNamespace
namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	/// <summary>
	/// Address strings for the object with logical name 0.0.128.5.1.255: Data reads attribute 2
	/// with class 1, and the five settings use class 0, attributes 3 to 7.
	/// </summary>
	public static class Client1
	{
		public const string Data = "CID=1;LN=0.0.128.5.1.255;Att=2";

		public const string IPAddress = "CID=0;LN=0.0.128.5.1.255;Att=3";

		public const string TCPPort = "CID=0;LN=0.0.128.5.1.255;Att=4";

		public const string ConnectMode = "CID=0;LN=0.0.128.5.1.255;Att=5";

		public const string PhoneNumber = "CID=0;LN=0.0.128.5.1.255;Att=6";

		public const string ConnectionDelay = "CID=0;LN=0.0.128.5.1.255;Att=7";
	}
}
