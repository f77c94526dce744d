/*
 * Address strings for attributes 3 to 6 of a single class 1 object, 0.0.128.9.0.255, covering
 * channel selection and switching.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class QueryChannel
    {
        public const string ChannelSelection = "CID=1;LN=0.0.128.9.0.255;Att=3";

        public const string MainChannel = "CID=1;LN=0.0.128.9.0.255;Att=4";

        public const string ReserveChannel = "CID=1;LN=0.0.128.9.0.255;Att=5";

        public const string ChannelSwitchThreshold = "CID=1;LN=0.0.128.9.0.255;Att=6";
    }
}
