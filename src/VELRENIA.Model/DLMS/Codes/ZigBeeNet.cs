/*
 * One address: the buffer, attribute 2, of class 7 object 0.0.128.3.2.255.
 */
namespace VELRENIA.Model.DLMS.Codes
{
	public static class ZigBeeNet
	{
		public const string Data = "CID=7;LN=0.0.128.3.2.255;Att=2";
	}
}
