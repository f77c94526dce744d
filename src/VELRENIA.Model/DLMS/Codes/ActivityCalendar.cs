/*
 * DLMS addresses for calendar data, each written as class id, logical name and attribute index.
 * The active and passive sets mirror each other on the class 20 object 0.0.13.0.0.255. Name,
 * season, week and day use attributes 2 to 5 when active and 6 to 9 when passive, and attribute 10
 * holds the activation time.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class ActivityCalendar
    {
        public const string CalendarNameActive      = "CID=20;LN=0.0.13.0.0.255;Att=2";
        public const string SeasonProfileActive     = "CID=20;LN=0.0.13.0.0.255;Att=3";
        /// <summary>
        /// Each CRC is a separate class 1 object whose group five runs 200 to 205: season, week and
        /// day active, then season, week and day passive.
        /// </summary>
        public const string SeasonCrcActive         = "CID=1;LN=1.0.0.128.200.255;Att=2";
        public const string WeekProfileActive       = "CID=20;LN=0.0.13.0.0.255;Att=4";
        public const string WeekCrcActive           = "CID=1;LN=1.0.0.128.201.255;Att=2";
        public const string DayProfileActive        = "CID=20;LN=0.0.13.0.0.255;Att=5";
        public const string DayCrcActive            = "CID=1;LN=1.0.0.128.202.255;Att=2";
        public const string CalendarNamePassive     = "CID=20;LN=0.0.13.0.0.255;Att=6";
        public const string SeasonProfilePassive    = "CID=20;LN=0.0.13.0.0.255;Att=7";
        public const string SeasonCrcPassive        = "CID=1;LN=1.0.0.128.203.255;Att=2";
        public const string WeekProfilePassive      = "CID=20;LN=0.0.13.0.0.255;Att=8";
        public const string WeekCrcPassive          = "CID=1;LN=1.0.0.128.204.255;Att=2";
        public const string DayProfilePassive       = "CID=20;LN=0.0.13.0.0.255;Att=9";
        public const string DayCrcPassive           = "CID=1;LN=1.0.0.128.205.255;Att=2";
        public const string ActivatePassiveCalendarTime = "CID=20;LN=0.0.13.0.0.255;Att=10";
    }
}
