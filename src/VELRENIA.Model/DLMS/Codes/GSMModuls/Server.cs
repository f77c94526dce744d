/*
 * Address strings for object 0.0.128.5.5.255. There is no IPAddress entry, so TCPPort sits at
 * attribute 3, and three phone numbers take attributes 5 to 7.
 */
namespace VELRENIA.Model.DLMS.Codes.GSMModuls
{
	public static class Server
    {
        public const string Data = "CID=1;LN=0.0.128.5.5.255;Att=2";

        public const string TCPPort = "CID=0;LN=0.0.128.5.5.255;Att=3";

        public const string ConnectMode = "CID=0;LN=0.0.128.5.5.255;Att=4";

        public const string PhoneNumber = "CID=0;LN=0.0.128.5.5.255;Att=5";

        public const string PhoneNumber2 = "CID=0;LN=0.0.128.5.5.255;Att=6";

        public const string PhoneNumber3 = "CID=0;LN=0.0.128.5.5.255;Att=7";
    }
}
