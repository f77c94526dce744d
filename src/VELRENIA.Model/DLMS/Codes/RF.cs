/*
 * One address: attribute 2 of class 1 object 0.0.128.4.3.255.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class RF
    {
        public const string SoftwareVersion = "CID=1;LN=0.0.128.4.3.255;Att=2";
    }
}
