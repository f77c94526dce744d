/*
 * These two strings read the same objects as TransparentMode's two entries, paired in the same
 * order.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class Tunnel
    {
        public const string DeviceChannel = "CID=1;LN=0.0.128.7.0.255;Att=2";

        public const string ServerChannel = "CID=1;LN=0.0.128.8.0.255;Att=2";
    }
}
