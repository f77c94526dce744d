/*
 * Address strings for Password1 and Password2, which differ only in logical-name group five (1
 * versus 2).
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class AccessLevel
    {
        public const string Password1       = "CID=1;LN=0.0.128.100.1.255;Att=2";
        public const string Password2       = "CID=1;LN=0.0.128.100.2.255;Att=2";
    }
}
