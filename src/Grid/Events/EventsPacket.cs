/*
 * Describes the results of a paged event fetch. StartGet in IEventsStorage2 returns a
 * StartGetResult holding the request id and the total number of events. The events then arrive as
 * EventsPacket chunks, each tagged with the same RequestId, a sequence Index, and an IsLast flag
 * that marks the final chunk.
 */
using System;
using System.Runtime.Serialization;

namespace Grid.Events
{
    [DataContract]
    [Serializable]
    public struct StartGetResult
    {
        [DataMember]
        private int _requestId;
        [DataMember]
        private readonly int _eventsCount;

        public StartGetResult(int requestId, int eventsCount)
        {
            _requestId = requestId;
            _eventsCount = eventsCount;
        }

        public int RequestId { get { return _requestId; }}
        public int EventsCount { get { return _eventsCount; } }
    }

    [DataContract]
    [Serializable]
    public class EventsPacket
    {
        [DataMember]
        private int _requestId;

        [DataMember]
        private bool _isLast;
        [DataMember]
        private EventData[] _data;
        [DataMember]
        private int _index;

        /// <summary>
        /// Leaves Data null, Index and RequestId 0, and IsLast false.
        /// </summary>
        public EventsPacket()
        {
        }

        public EventsPacket(int requestId, int index, bool isLast, EventData[] events)
        {
            _requestId = requestId;
            _index = index;
            _isLast = isLast;
            // The caller's array is stored as a reference, not copied.
            _data = events;
        }

        public int RequestId { get { return _requestId; } }
        public int Index { get { return _index; } }
        public bool IsLast { get { return _isLast; } }
        public EventData[] Data { get { return _data; } }
    }
}
