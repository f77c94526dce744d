/*
 * Converts between dates and week numbers, using weeks that start on Monday. GetDayOfWeek maps
 * Monday to 0 and Sunday to 6, and the other methods build on that mapping. Week-of-year lookups
 * treat the week containing 1 January as week 1. GetMonthByWeek instead counts weeks from the
 * year's first Thursday and returns the month that Thursday falls in.
 */
using System;
using System.Globalization;

namespace VELRENIA.Utils
{
    public static class DateTimeExtensions
    {
        const int DaysInWeek = 7;
        const int ThursdayIndex = 3;

        public static int GetWeekOfYear(this DateTime d)
        {
            var calendar = new GregorianCalendar();
            return calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
        }

        public static DateTime AddWeeks(this DateTime d, int weeks)
        {
            return d.AddDays(weeks * DaysInWeek);
        }

        /// <summary>
        /// Example for 2019, where 1 January is a Tuesday: week 2 gives 8 January, which is rewound
        /// by 1 day to Monday 7 January.
        /// </summary>
        public static DateTime WeekOfYearToDateTime(int year, int weekOfYear)
        {
            //1 january is 1 week of year.
            var dateTime = new DateTime(year, 1, 1);
            
            if (weekOfYear == 1)
            {
                return dateTime;
            }
            var date = dateTime.AddWeeks(weekOfYear - 1);
            return RewindDateAtTheBeginingOfWeek(date);
        }

        public static int GetMonthByWeek(int year, int week)
        {
            // Week 53 is fixed to December rather than computed.
            if (week == 53)
            {
                return 12;
            }
            else
            {
                // Example for 2021: the first Thursday is 7 January, plus 4 weeks gives 4
                // February, so the result is month 2.
                return GetFirstThursdayOfYear(year).AddWeeks(week - 1).Month;
            }
        }

        public static DateTime GetFirstThursdayOfYear(int year)
        {
            var date = new DateTime(year, 1, 1);
            DateTime firstThu;
            int dow = date.GetDayOfWeek();
            // Friday to Sunday (4 to 6): for 2021, with dow 4, the next Monday is 3 days later (4
            // January) and Thursday 3 days after that (7 January). Otherwise, for 2019 (Tuesday,
            // dow 1), 2 days are added to reach 3 January.
            if (dow > ThursdayIndex)
            {
                int daysToNextWeek = DaysInWeek - dow;
                firstThu = date.AddDays(daysToNextWeek + ThursdayIndex);
            }
            else
            {
                firstThu = date.AddDays(ThursdayIndex - dow);
            }
            return firstThu;
        }

        private static DateTime RewindDateAtTheBeginingOfWeek(this DateTime date)
        {
            int dow = date.GetDayOfWeek();

            date = date.AddDays(-dow);
            
            return date;
        }

        private static int GetDayOfWeek(this DateTime date)
        {
            int dow = (int)date.DayOfWeek;
            if (dow == 0) dow = 7;
            dow--;
            return dow;
        }
    }
}
