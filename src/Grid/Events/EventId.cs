/*
 * Defines the columns events can be sorted by and a serializable sort instruction that renders
 * itself as an SQL ordering term. SortDirection.ToString relies on the ToSqlName extension to map
 * each column to its bracketed database column name. A direction other than ascending appends
 * DESC.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Grid.Events
{
    /// <summary> Колонка сортировки </summary>
    public enum EventColumn
    {
        Object, EventType, EventTime,
        /// <summary> Время получения события сервером </summary>
        TimeSrv,
        /// <summary>
        /// These aliases share values with Object and EventTime, so ToSqlName maps ObjectId to
        /// [IDOBJECT] and TimeDev to [TIME_EVENT].
        /// </summary>
        ObjectId = Object,
        TimeDev = EventTime,
    }

    [Serializable]
    [DataContract]
    public struct SortDirection
    {
        /// <summary> Колонка сортировки </summary>
        [DataMember]
        public readonly EventColumn Column;
        [DataMember]
        public readonly ListSortDirection Direction;

        public SortDirection(EventColumn column, ListSortDirection direction = ListSortDirection.Ascending)
        {
            Column = column;
            Direction = direction;
        }

        public override string ToString()
        {
            // Ascending gives the bare column name, and any other direction appends DESC; for
            // example, (TimeSrv, Descending) gives "[TIME_RECEIPT] DESC". A default-initialised
            // struct is (Object, Ascending), which gives "[IDOBJECT]".
            return Direction == ListSortDirection.Ascending
                ? string.Format("{0}", Column.ToSqlName())
                : string.Format("{0} DESC", Column.ToSqlName());
        }
    }

    internal static class Extentions
    {
        /// <summary> Имя колонки в SQL </summary>
        public static string ToSqlName(this EventColumn column)
        {
            switch (column)
            {
                case EventColumn.EventTime:
                    return "[TIME_EVENT]";
                case EventColumn.EventType:
                    return "[IDOBJECT_CODE_EVENT]";
                case EventColumn.Object:
                    return "[IDOBJECT]";
                case EventColumn.TimeSrv:
                    return "[TIME_RECEIPT]";
                // A value outside the declared members, such as an integer cast to EventColumn,
                // yields an empty string.
                default:
                    return string.Empty;
            }
        }
    }
}
