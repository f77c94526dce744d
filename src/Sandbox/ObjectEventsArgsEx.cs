/*
 * Event payload carrying a sequence of object events, stored as given and settable only through
 * the constructor.
 */
using System;
using System.Collections.Generic;
using Grid.Events;

namespace Sandbox
{
    public class ObjectEventsArgsEx : EventArgs
    {
        public IEnumerable<EventBase> Events { get; private set; }

        public ObjectEventsArgsEx(IEnumerable<EventBase> events)
        {
            Events = events;
        }
    }
}
