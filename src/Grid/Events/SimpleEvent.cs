/*
 * Flat serializable mirrors of EventId, EventBase and Event that hold numeric ids in place of
 * object references. EventSimplifyer converts in both directions: it reads Source.Id and
 * EventObjectType.ID when simplifying, and resolves those ids back through IAddressSpace when
 * restoring. The three Simple classes form an inheritance chain, so each level adds fields to the
 * one before it.
 */
using System;
using System.Runtime.Serialization;
using Grid;

namespace Grid.Events
{
    /// <summary>
    /// Identity of an event: the source id, the event object type id and the time of the event.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SimpleEventId
    {
        [DataMember]
        public int IdSource{ get; set; }

        [DataMember]
        public int IdEventObjectType{ get; set; }

        [DataMember]
        public DateTime TimeEvent { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SimpleEventBase: SimpleEventId
    {
        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double? PrevValue { get; set; }

        [DataMember]
        public DateTime TimeReceipt { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SimpleEvent : SimpleEventBase
    {
        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public bool Ack { get; set; }

        [DataMember]
        public DateTime? AckTime { get; set; }

        [DataMember]
        public string AckFamily { get; set; }

        [DataMember]
        public DateTime? TimeInsert { get; set; }
    }

    public static class EventSimplifyer
    {
        /// <summary>
        /// Reads Source and EventObjectType directly, so both must be set on the event before this
        /// is called.
        /// </summary>
        public static SimpleEventId SimplifyId(this EventId e)
        {
            return new SimpleEventId { 
                IdSource = e.Source.Id, 
                IdEventObjectType = e.EventObjectType.ID, 
                TimeEvent = e.TimeEvent };
        }

        public static SimpleEventBase SimplifyBase(this EventBase e)
        {
            return new SimpleEventBase {
                IdEventObjectType = e.EventObjectType.ID, 
                IdSource = e.Source.Id, 
                PrevValue = e.PrevValue,
                Value = e.Value, 
                TimeEvent = e.TimeEvent,
                TimeReceipt = e.TimeReceipt, };            
        }

        /// <summary>
        /// Copies the base fields first. The acknowledgement, comment and insert-time fields are
        /// filled in only later, when the object is a full Event.
        /// </summary>
        public static SimpleEvent Simplify(this EventBase e)
        {
            SimpleEvent eventSimple = new SimpleEvent
                         {  IdEventObjectType = e.EventObjectType.ID,
                            IdSource = e.Source.Id, 
                            PrevValue = e.PrevValue,
                            Value = e.Value, 
                            TimeEvent = e.TimeEvent,
                            TimeReceipt = e.TimeReceipt
                         };
            // For any other EventBase type the cast yields null, so Ack stays false and AckFamily,
            // AckTime, Comment and TimeInsert stay null.
            Event fullEvent = e as Event;
            if (fullEvent != null)
            {
                eventSimple.Ack = fullEvent.Ack;
                eventSimple.AckFamily = fullEvent.AckFamily;
                eventSimple.AckTime = fullEvent.AckTime;
                eventSimple.Comment = fullEvent.Comment;
                eventSimple.TimeInsert = fullEvent.TimeInsert;
            }
            return eventSimple;
        }

        /// <summary>
        /// Reverses Simplify: both ids are resolved through the address space, and every other
        /// field is copied, so all fields that Simplify wrote are restored.
        /// </summary>
        public static Event Complcate(this SimpleEvent e, IAddressSpace addressSpace)
        {
            return new Event
                        {
                            Source = addressSpace.ObjectById(e.IdSource),
                            EventObjectType = addressSpace.Dictionary.GetObjectByID(e.IdEventObjectType),
                            TimeEvent = e.TimeEvent,
                            Value = e.Value,
                            PrevValue = e.PrevValue,
                            TimeReceipt = e.TimeReceipt,
                            Comment = e.Comment,
                            Ack = e.Ack,
                            AckFamily = e.AckFamily, 
                            AckTime = e.AckTime,
                            TimeInsert = e.TimeInsert
                        };
        }

        /// <summary>
        /// Declared without this, so it must be called as an ordinary static method. It returns an
        /// Event whose acknowledgement and comment fields keep their defaults.
        /// </summary>
        public static EventBase ComplcateBase(SimpleEventBase e, IAddressSpace addressSpace)
        {
            return new Event
                {
                    Source = addressSpace.ObjectById(e.IdSource),
                    EventObjectType = addressSpace.Dictionary.GetObjectByID(e.IdEventObjectType),
                    TimeEvent = e.TimeEvent,
                    Value = e.Value,
                    PrevValue = e.PrevValue,
                    TimeReceipt = e.TimeReceipt
                };
        }

        /// <summary>
        /// Builds an Event that has only the identity fields set, and returns it typed as EventId.
        /// </summary>
        public static EventId ComplcateId(SimpleEventId e, IAddressSpace addressSpace)
        {
            return new Event
                {
                    Source = addressSpace.ObjectById(e.IdSource),
                    EventObjectType = addressSpace.Dictionary.GetObjectByID(e.IdEventObjectType),
                    TimeEvent = e.TimeEvent
                };
        }
    }
}
