namespace VELRENIA.Model.DLMS.Codes
{
    /// <summary>
    /// Address strings for objects 0.0.128.0.2 to 0.0.128.0.5; Data is a class 7 table, and the
    /// others are class 1 values.
    /// </summary>
    public static class PLCNet
    {
        public const string Data = "CID=7;LN=0.0.128.0.2.255;Att=2";

        public const string DuplicationFlag = "CID=1;LN=0.0.128.0.3.255;Att=2";

        public const string LastAnswerQuality = "CID=1;LN=0.0.128.0.4.255;Att=2";

        public const string ConnectionQuality = "CID=1;LN=0.0.128.0.5.255;Att=2";
    }
}
