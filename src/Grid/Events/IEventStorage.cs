/*
 * Contract for an event store: it saves batches of events, reads events for a set of sources
 * within optional time bounds and a time-zone id, and acknowledges or comments on identified
 * events.
 */
using System;
using System.Collections.Generic;
using Grid;

namespace Grid.Events
{
    /// <summary> Методы для работы с событиями </summary>
    public interface IEventStorage
    {
        bool PutEvents(IEnumerable<EventBase> events);

        IEnumerable<EventBase> GetEvents(IEnumerable<IObjectBase> sources, 
                                DateTime? timeBegin, DateTime? timeEnd, 
                                string timeZoneId);

        void Ack(IEnumerable<EventId> events, string who, string comment);

        void Comment(IEnumerable<EventId> events, string comment);
    }    
}
