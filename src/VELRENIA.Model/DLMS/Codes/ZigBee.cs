namespace VELRENIA.Model.DLMS.Codes
{
    /// <summary>
    /// SoftwareVersion uses object 0.0.128.3.1.255; every other entry is an attribute of
    /// 0.0.128.3.0.255.
    /// </summary>
    public static class ZigBee
    {
		public const string SoftwareVersion = "CID=1;LN=0.0.128.3.1.255;Att=2";

        /// <summary>
        /// Attribute indexes 2 to 13 are all in use on one object; look here before adding another.
        /// </summary>
        public const string Activity = "CID=0;LN=0.0.128.3.0.255;Att=8";

        public const string Data = "CID=1;LN=0.0.128.3.0.255;Att=2";

		public const string NetKey = "CID=0;LN=0.0.128.3.0.255;Att=4";

		public const string EncryptionKey = "CID=0;LN=0.0.128.3.0.255;Att=6";

		public const string ChannelMask = "CID=0;LN=0.0.128.3.0.255;Att=3";

		public const string Mode = "CID=0;LN=0.0.128.3.0.255;Att=7";

		public const string AnswerTimeout = "CID=0;LN=0.0.128.3.0.255;Att=5"; 
		/// <summary>
		/// "Уровень усиления" AmplificationLevel
		/// </summary>
		public const string Amplification = "CID=0;LN=0.0.128.3.0.255;Att=10";
		/// <summary>
		/// "Шифрование"  Encryption(false - отключено,true - включено)
		/// </summary>
		public const string Encryption = "CID=0;LN=0.0.128.3.0.255;Att=9";
        /// <summary>
        /// "Тестовый режим" TestMode (false - Не активно, true - Активно)
        /// </summary>
        public const string TestMode = "CID=0;LN=0.0.128.3.0.255;Att=11";
        /// <summary>
        /// "Тестовая частота" (Byte) диапазон 0-15
        /// </summary>
        public const string TestFrequency = "CID=0;LN=0.0.128.3.0.255;Att=12";
        /// <summary>
        /// "Тестовая мощность" (Byte) диапазон 0-100
        /// </summary>
        public const string TestSignalPower = "CID=0;LN=0.0.128.3.0.255;Att=13";
	}
}
