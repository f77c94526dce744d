/*
 * Attribute 5 of RelayABC's object, plus method numbers: 1 to disconnect and 2 to reconnect.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class RelayManagement
    {
        public const string ControlMode = "CID=0;LN=0.0.96.3.10.255;Att=5";

        public const int DisconnectMethodId = 1;

        public const int ReconnectMethodId = 2;
    }
}
