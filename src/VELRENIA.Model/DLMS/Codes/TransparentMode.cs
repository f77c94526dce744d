/*
 * TransportedProtocol equals Tunnel.DeviceChannel, and BypassInterface equals
 * Tunnel.ServerChannel.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class TransparentMode
    {
        public const string BypassInterface = "CID=1;LN=0.0.128.8.0.255;Att=2";

        public const string TransportedProtocol = "CID=1;LN=0.0.128.7.0.255;Att=2";
    }
}
