/*
 * Address strings for these settings, all attribute 2 of class 1 objects on 0.0.128.9.x.255. Group
 * five is 1 for IsEnabled, 14 for QueryState, and 2 or 4 to 12 for the rest, so 3 and 13 do not
 * appear here. DeviceSettings.ModuloAccount sits in the same series at 20.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class FuncUSPD
    {
        public const string IsEnabled  = "CID=1;LN=0.0.128.9.1.255;Att=2";
        public const string QueryState  = "CID=1;LN=0.0.128.9.14.255;Att=2";
        public const string IdInJournalOfDetectMeters  = "CID=1;LN=0.0.128.9.2.255;Att=2";
        public const string TimeOutMeter = "CID=1;LN=0.0.128.9.4.255;Att=2";
        public const string TimePollingMeter = "CID=1;LN=0.0.128.9.5.255;Att=2";
        public const string TimeWaitNextPollingMeter = "CID=1;LN=0.0.128.9.6.255;Att=2";
        public const string IdInJournalOfDiffTimeMeters = "CID=1;LN=0.0.128.9.7.255;Att=2";
        public const string TimeDiffMk2Meter = "CID=1;LN=0.0.128.9.8.255;Att=2";
        public const string IdInJournalOfChangeKoefMeters = "CID=1;LN=0.0.128.9.9.255;Att=2";
        public const string IdInJournalOfDayMeterings = "CID=1;LN=0.0.128.9.10.255;Att=2";
        public const string IdInJournalOfMonthMeterings = "CID=1;LN=0.0.128.9.11.255;Att=2";
        public const string IdInJournalOfEvents = "CID=1;LN=0.0.128.9.12.255;Att=2";
    }
}
