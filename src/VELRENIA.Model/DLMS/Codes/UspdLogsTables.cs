/*
 * Attribute 2, the buffer, of five class 7 profile objects: month and day logs, time difference,
 * events and transformation coefficients.
 */
namespace VELRENIA.Model.DLMS.Codes
{
    public static class UspdLogsTables 
    {
        public const string MonthLogs = "CID=7;LN=1.0.98.1.0.255;Att=2";
        
        public const string DayLogs = "CID=7;LN=1.0.98.2.0.255;Att=2";
        
        public const string DifferenceTimeLogs = "CID=7;LN=1.0.99.98.10.255;Att=2";

        public const string EventsLogs = "CID=7;LN=1.0.99.98.1.255;Att=2";

        public const string TransformationCoefficientsLogs = "CID=7;LN=0.0.21.0.130.255;Att=2";
    }
}
