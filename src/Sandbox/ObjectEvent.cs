/*
 * ObjectEvent pairs an OPC base object and its sandbox wrapper with an event code, two times and a
 * numeric datum. ObjectEventsArgs carries a sequence of these events as event arguments, kept as
 * passed.
 */
using System;
using System.Collections.Generic;
using OPCBase;
using OPCSandboxLib;

namespace Sandbox
{
    public class ObjectEvent
    {
        public IObject Object = null;
        public Object SandboxObject = null;

        public int EventCode = 0;
        public DateTime Timestamp;
        public DateTime RecievedTime;
        public double Data = 0.0;        
    }

    public class ObjectEventsArgs : EventArgs
    {
        public IEnumerable<ObjectEvent> Events { get; private set; }

        public ObjectEventsArgs(IEnumerable<ObjectEvent> events)
        {
            Events = events;
        }
    }
}
