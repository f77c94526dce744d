/*
 * Turns optional metering filters into one SQL condition: each getter yields a predicate, or null
 * when its filter is unset, and SqlCondition joins the non-null ones with "and", giving an empty
 * string when nothing is set. The SqlTime extensions format dates for these predicates
 * independently of the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AddressSpaceStorage.DAL
{
    public struct DalMeteringsFilters
    {
        public IEnumerable<ChannelInfo> Channels;
        public IEnumerable<int> Statuses;
        public bool IsInStatuses;
        public DateTime? TimeBegin;
        public DateTime? TimeEnd;

        public string SqlCondition
        {
            get
            {
                // Order is object ids, channel triples, statuses, then time bounds; with only one
                // channel set, having IdObject 5, Type 1, IntervalType 2 and ValueInterpretation
                // 3, the result is "IDOBJECT in (5) and ((IDTYPE_OBJECT = 1 and IDOBJECT_AVERAGE =
                // 2 and IDOBJECT_AGGREGATE = 3))".
                List<String> conditions =
                    new[]
                    {
                        GetObjCondition(),
                        GetChannelsCondition(),
                        GetStatusesCondition(),
                        GetTimeBeginCondition(),
                        GetTimeEndCondition(),
                    }.Where(condition => condition != null).ToList();
                return String.Join(" and ", conditions);
            }
        }

        private string GetObjCondition()
        {
            if (Channels == null || !Channels.Any())
            {
                return null;
            }
            return "IDOBJECT in (" +
                string.Join(", ", Channels.Select(ch => ch.IdObject)) + ")";
        }

        private string GetChannelsCondition()
        {
            if (Channels == null || !Channels.Any())
            {
                return null;
            }
            string channelsCondition = String.Join(" or ",
                Channels.Select(
                    ch =>
                        string.Format(
                            "(IDTYPE_OBJECT = {0} and IDOBJECT_AVERAGE = {1} and IDOBJECT_AGGREGATE = {2})", ch.Type,
                            ch.IntervalType, ch.ValueInterpretation)));
            return string.Format("({0})", channelsCondition);
        }

        private string GetStatusesCondition()
        {
            // A null Statuses means no status filter; otherwise IsInStatuses picks between in and
            // not in.
            if (Statuses == null)
            {
                return null;
            }
            return (IsInStatuses ? "Status in (" : "Status not in (") + string.Join(", ", Statuses) + ")";
        }

        private String GetTimeBeginCondition()
        {
            if (TimeBegin == null)
            {
                return null;
            }
            // Both bounds compare TIME_END and both are inclusive, so TimeBegin keeps rows that
            // end at or after it.
            return string.Format("TIME_END>='{0}'", TimeBegin.SqlTime());
        }

        private String GetTimeEndCondition()
        {
            if (TimeEnd == null)
            {
                return null;
            }
            return string.Format("TIME_END<='{0}'", TimeEnd.SqlTime());
        }
    }
    static class SqlExtentions
    {
        /// <summary>
        /// A null time yields null, which string.Format renders as empty text.
        /// </summary>
        public static string SqlTime(this DateTime? time)
        {
            if (time != null)
            {
                return time.Value.SqlTime();
            }
            return null;
        }

        public static string SqlTime(this DateTime time)
        {
            // 24-hour time to whole seconds, with no separators in the date part, independent of
            // the current culture.
            return time.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
