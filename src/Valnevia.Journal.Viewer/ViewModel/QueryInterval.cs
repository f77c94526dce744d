/*
 * Describes the three query periods and turns a date into the half-open range, from From up to but
 * not including To, that contains it. From and To are recomputed from DateTime.Now on every read,
 * so the range moves on as the clock passes midnight or a period boundary. CreateIntervals returns
 * them in the order Day, Week, Month; MainViewModel takes index 0 as the current day.
 */
using Valnevia.Journal.Viewer.Properties;
using System;

namespace Valnevia.Journal.Viewer.ViewModel
{
    /// <summary>
    /// Интервал запроса записей журнала (день, неделя, месяц)
    /// </summary>
    public class QueryInterval
    {
        private QueryIntervalType _type;

        internal QueryInterval(string header, QueryIntervalType type)
        {
            Header = header;
            _type = type;
        }

        /// <summary>
        /// Returns the enum name, not the localized Header.
        /// </summary>
        public override string ToString()
        {
            return _type.ToString();
        }

        public static QueryInterval[] CreateIntervals()
        {
            return new QueryInterval[]
            {
                new QueryInterval(Resources.Day, QueryIntervalType.Day),
                new QueryInterval(Resources.Week, QueryIntervalType.Week),
                new QueryInterval(Resources.Month, QueryIntervalType.Month)
            };
        }

        public string Header { get; private set; }
        public DateTime From => FromDateTime(DateTime.Now);
        public DateTime To => ToDateTime(DateTime.Now);
        internal QueryIntervalType Type => _type;

        /// <summary>
        /// Returns the start of the period at midnight, with the time of day dropped. For example,
        /// 15 Mar 14:30 gives 15 Mar for Day, the preceding Monday for Week and 1 Mar for Month.
        /// </summary>
        internal DateTime FromDateTime(DateTime date)
        {
            switch (Type)
            {
                case QueryIntervalType.Day:
                    return new DateTime(date.Year, date.Month, date.Day);

                case QueryIntervalType.Week:
                    // The week starts on Monday: on Wednesday (DayOfWeek 3) this subtracts 2 days,
                    // on Sunday (0) it subtracts 6.
                    var weekStart = date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
                    return new DateTime(weekStart.Year, weekStart.Month, weekStart.Day);

                case QueryIntervalType.Month:
                    return new DateTime(date.Year, date.Month, 1);

                default:
                    return date;
            }
        }
        /// <summary>
        /// Returns the first moment of the next period, which lies outside the range. For Week,
        /// Wednesday (3) adds 7 - 2 = 5 days to reach next Monday, Sunday (0) adds 7 - 6 = 1, and
        /// Monday adds 7. For Month, 15 Dec gives 1 Jan of the next year.
        /// </summary>
        internal DateTime ToDateTime(DateTime date)
        {
            switch (Type)
            {
                case QueryIntervalType.Day:
                    return new DateTime(date.Year, date.Month, date.Day).AddDays(1);

                case QueryIntervalType.Week:
                    var nextWeekStart = date.AddDays(7 - ((int)date.DayOfWeek + 6) % 7);
                    return new DateTime(nextWeekStart.Year, nextWeekStart.Month, nextWeekStart.Day);

                case QueryIntervalType.Month:
                    return new DateTime(date.Year, date.Month, 1).AddMonths(1);

                default:
                    return date;
            }
        }
    }
}
