/*
 * Week selector: First, PreLast, Last, WithoutWeeks and EveryWeek as 0 to 4.
 */
namespace VELRENIA.Model.DLMS
{
    public enum WeekNumber
    {
        First       = 0,
        PreLast     = 1,
        Last        = 2,
        WithoutWeeks= 3,
        EveryWeek   = 4
    }
}
