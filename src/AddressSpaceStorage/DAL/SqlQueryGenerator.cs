/*
 * Extension methods turn event request parameters into SQL SELECT statements on the [PROTOCOL]
 * table. ToWhereClause adds interval, acknowledgement, object and event type rules in that order
 * through AddWhereRule, which opens with WHERE and joins later rules with AND. The full-parameter
 * overload numbers rows with ROW_NUMBER over the requested sort plus fixed tie-breakers. When
 * Count is nonzero, it wraps that query to return one page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Grid.Events;

namespace AddressSpaceStorage.DAL
{
    static class SqlQueryGenerator
    {
        const string EventsTableName = "[PROTOCOL]";

        public static string ToSqlSelect(this EventsRequestParams requestParams, string columns = "*")
        {
            string whereClause = ToWhereClause(requestParams);

            return string.Format("SELECT {0} FROM {1} {2}", columns, EventsTableName, whereClause);
        }

        public static string ToSqlSelect(this EventsRequestParamsFull requestParams)
        {
            var rowNumberingClause = ToRowNumberingClause(requestParams);
            string whereClause = ToWhereClause(requestParams);

            var innerSelect = string.Format("SELECT {0}, * FROM {1} {2}", rowNumberingClause, EventsTableName, whereClause);

            // A Count of 0 returns every matching row unpaged, with the RowNumber column still
            // present.
            if (requestParams.Count == 0)
            {
                return innerSelect;
            }

            // RowNumber is 1-based, so Skip 20 and Count 10 select rows 21 through 30.
            return string.Format("SELECT * FROM ({0}) A WHERE {1} BETWEEN {2} AND {3}", innerSelect, "[RowNumber]", requestParams.Skip + 1, requestParams.Skip + requestParams.Count);
        }

        private static object ToRowNumberingClause(EventsRequestParamsFull requestParams)
        {
            // Works on a copy of the caller's sort list; TimeSrv, ObjectId and TimeDev are
            // appended ascending when absent, so a sort on ObjectId descending becomes ObjectId
            // descending, then TimeSrv, then TimeDev.
            var sortDirections = requestParams.SortDirections.ToList();
            if (!sortDirections.Any(sd => sd.Column == EventColumn.TimeSrv))
            {
                sortDirections.Add(new SortDirection(EventColumn.TimeSrv, ListSortDirection.Ascending));
            }
            if (!sortDirections.Any(sd => sd.Column == EventColumn.ObjectId))
            {
                sortDirections.Add(new SortDirection(EventColumn.ObjectId, ListSortDirection.Ascending));
            }
            if (!sortDirections.Any(sd => sd.Column == EventColumn.TimeDev))
            {
                sortDirections.Add(new SortDirection(EventColumn.TimeDev, ListSortDirection.Ascending));
            }

            // Each SortDirection is written through its string form.
            string rowOrder = string.Join(", ", sortDirections);
            return string.Format("ROW_NUMBER() OVER(ORDER BY {0}) AS RowNumber", rowOrder);
        }

        private static string ToWhereClause(EventsRequestParams requestParams)
        {
            var whereClause = new StringBuilder();
            AddIntervalFilter(requestParams, whereClause);
            AddAckFilter(requestParams, whereClause);
            AddObjectsFilter(requestParams, whereClause);
            AddEventTypesFilter(requestParams, whereClause);

            return whereClause.ToString();
        }

        private static void AddEventTypesFilter(EventsRequestParams requestParams, StringBuilder whereClause)
        {
            // Event types are written as their integer values; an empty collection yields an empty
            // string and adds no rule.
            string eventTypes = string.Join(", ", requestParams.EventsTypes.Cast<int>());
            if (!string.IsNullOrEmpty(eventTypes))
            {
                AddWhereRule(whereClause, string.Format("{0} IN ({1})", "[IDOBJECT_CODE_EVENT]", eventTypes));
            }
        }

        private static void AddObjectsFilter(EventsRequestParams requestParams, StringBuilder whereClause)
        {
            string ids = string.Join(", ", requestParams.ObjectsIds);
            if (!string.IsNullOrEmpty(ids))
            {
                AddWhereRule(whereClause, string.Format("{0} IN ({1})", "[IDOBJECT]", ids));
            }
        }

        private static void AddIntervalFilter(EventsRequestParams requestParams, StringBuilder whereClause)
        {
            // MinValue and MaxValue mean an open bound; each bound is checked on its own and is
            // inclusive.
            if (requestParams.Begin != DateTime.MinValue)
            {
                AddWhereRule(whereClause, string.Format("{0} >= '{1}'", "[TIME_EVENT]", requestParams.Begin.SqlTime()));
            }
            if (requestParams.End != DateTime.MaxValue)
            {
                AddWhereRule(whereClause, string.Format("{0} <= '{1}'", "[TIME_EVENT]", requestParams.End.SqlTime()));
            }

        }

        private static void AddAckFilter(EventsRequestParams requestParams, StringBuilder whereClause)
        {
            switch (requestParams.AckFilter)
            {
                case AckFilter.AckOn:
                    AddWhereRule(whereClause, string.Format("{0} <> 0", "[ACK]"));
                    break;
                case AckFilter.AckOff:
                    AddWhereRule(whereClause, string.Format("{0} = 0", "[ACK]"));
                    break;
                // Any other AckFilter value adds no acknowledgement rule.
                default:
                    break;
            }

        }

        private static void AddWhereRule(StringBuilder whereClause, string rule)
        {
            // Example: rules A then B give "WHERE (A) AND (B)"; with no rules the clause stays
            // empty and the SELECT ends with a blank.
            if (whereClause.Length == 0)
            {
                whereClause.Append(string.Format("WHERE ({0})", rule));
            }
            else
            {
                whereClause.Append(string.Format(" AND ({0})", rule));
            }
        }
    }
}
