using System;

namespace Grid.Events
{
    /// <summary>
    /// Kind of an event; a value is the id of the event's object type in the dictionary.
    /// </summary>
    public enum EventType
    {
    }

    /// <summary>
    /// What names an event: its object, its type and its time.
    /// </summary>
    public class EventId
    {
        public IObjectBase Source { get; set; }
        public IObjectDefinition EventObjectType { get; set; }
        public DateTime TimeEvent { get; set; }
    }

    /// <summary>
    /// An event with its value, the value before it, and when it was received.
    /// </summary>
    public class EventBase : EventId
    {
        public double Value { get; set; }
        public double? PrevValue { get; set; }
        public DateTime TimeReceipt { get; set; }
    }

    /// <summary>
    /// A stored event with its acknowledgement and comment.
    /// </summary>
    public class Event : EventBase
    {
        public bool Ack { get; set; }
        public string AckFamily { get; set; }
        public DateTime? AckTime { get; set; }
        public string Comment { get; set; }
        public DateTime? TimeInsert { get; set; }
    }
}
