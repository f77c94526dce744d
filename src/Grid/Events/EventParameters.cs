/*
 * Builds the criteria for an event query. EventsRequestParams collects object ids, event types, a
 * time interval and an acknowledgement filter. By default it has empty lists, the range
 * DateTime.MinValue to DateTime.MaxValue, and AckFilter.Any. EventsRequestParamsFull adds an
 * ordered list of sort directions and a skip/count window for paging. NewGetEventsPacketArgs wraps
 * an EventsPacket so it can be raised through the NewGetEventsPacket event of IEventsStorage2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid.Events
{
    /// <summary> Тип фильтра для квитированности </summary>
    public enum AckFilter
    {
        Any, AckOnly, NotAckOnly,
        AckOn = AckOnly,
        AckOff = NotAckOnly,
    }

    /// <summary> Параметры событий для запроса </summary>
    [Serializable]
    public class EventsRequestParamsFull : EventsRequestParams
    {
        private List<SortDirection> _sortDirections;
        private int _skip;
        private int _count;

        public EventsRequestParamsFull()
        {
            _sortDirections = new List<SortDirection>();
        }

        public void AddSortDirection(SortDirection sortDirection)
        {
            _sortDirections.Add(sortDirection);
        }

        /// <summary>
        /// Accepts skip of 0 or more and count of 1 or more. For example, SetLimit(20, 10)
        /// describes the third page of ten events. Until this is called, Skip and Count both stay
        /// 0.
        /// </summary>
        public void SetLimit(int skip, int count)
        {
            if (skip < 0)
                throw new ArgumentOutOfRangeException("skip", skip, "Количество пропускаемых не может быть меньше 0");
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count", count, "Количество должно быть больше 1");

            _skip = skip;
            _count = count;
        }

        /// <summary> Направления сортировок </summary>
        public IEnumerable<SortDirection> SortDirections{ get { return _sortDirections; } }
        /// <summary> Сколько пропустить событий для сортировки </summary>
        public int Skip{ get { return _skip; } }
        /// <summary> Сколько событий нужно получить </summary>
        public int Count{ get { return _count; } }
    }

    /// <summary> Параметры событий для запроса </summary>
    [Serializable]
    public class EventsRequestParams
    {
        public AckFilter AckFilter;
        private readonly List<int> _objectsIds;
        private readonly List<int> _eventsTypes;
        private DateTime _begin;
        private DateTime _end;

        public EventsRequestParams()
        {
            _objectsIds = new List<int>();
            _eventsTypes = new List<int>();
            // MinValue and MaxValue act as open bounds, so a fresh instance covers all times.
            _begin = DateTime.MinValue;
            _end = DateTime.MaxValue;
            AckFilter = AckFilter.Any;
        }

        /// <summary> Установить интервал получения событий </summary>
        public void SetInterval(DateTime begin, DateTime end)
        {
            // Equal begin and end are accepted, which gives a single-instant interval.
            if (end < begin)
                throw new ArgumentException("Начало интервала больше окончания", "begin");

            _begin = begin;
            _end = end;
        }

        public void SetEndsWith(DateTime end)
        {
            // This overwrites both bounds. Calling SetBeginsWith and then SetEndsWith keeps only
            // the end bound, because the begin is reset to MinValue.
            SetInterval(DateTime.MinValue, end);
        }

        public void SetBeginsWith(DateTime begin)
        {
            SetInterval(begin, DateTime.MaxValue);
        }

        /// <summary>
        /// Ids are appended without checking for duplicates.
        /// </summary>
        public void AddObject(int objectId)
        {
            _objectsIds.Add(objectId);
        }

        public void AddObjects(params int[] objectsIds)
        {
            _objectsIds.AddRange(objectsIds);
        }

        public void AddEventType(EventType eventType)
        {
            _eventsTypes.Add((int)eventType);
        }

        public void AddEventTypes(params EventType[] eventTypes)
        {
            // Event types are stored as integers and cast back to EventType by the EventsTypes
            // property.
            _eventsTypes.AddRange(eventTypes.Cast<int>());
        }

        /// <summary> Идентификаторы объектов </summary>
        public IEnumerable<int> ObjectsIds { get { return _objectsIds; } }
        /// <summary> Типы событий </summary>
        public IEnumerable<EventType> EventsTypes { get { return _eventsTypes.Cast<EventType>(); } }
        /// <summary> Начало интервала </summary>
        public DateTime Begin { get { return _begin; } }
        /// <summary> Окончание интервала </summary>
        public DateTime End { get { return _end; } }
    }

    /// <summary>
    /// Carries one packet of a running request to subscribers of the storage's NewGetEventsPacket
    /// event.
    /// </summary>
    public class NewGetEventsPacketArgs : EventArgs
    {
        public readonly EventsPacket Packet;

        public NewGetEventsPacketArgs(EventsPacket packet)
        {
            Packet = packet;
        }
    }
}
