using System;
using System.Runtime.Serialization;

namespace Grid.Events
{
    /// <summary> Событие, передаваемое между клиентом и сервером </summary>
    [Serializable]
    [DataContract]
    public struct EventData
    {
        /// <summary> Номер строки таблицы </summary>
        [DataMember] private readonly int _rowNumber;
        /// <summary> Id объекта </summary>
        [DataMember] private readonly int _objectId;
        /// <summary> Текущее значение </summary>
        [DataMember] private readonly double _value;
        /// <summary> Время наступления события </summary>
        [DataMember] private readonly DateTime _eventTime;
        /// <summary> Время получения события </summary>
        [DataMember] private readonly DateTime _receiptTime;
        /// <summary> Тип события </summary>
        [DataMember] private readonly int _type;
        /// <summary> Важность события </summary>
        [DataMember] private readonly int _severity;
        /// <summary> Квитировано ли событие </summary>
        [DataMember] private readonly bool _ack;
        /// <summary> Время квитирования события </summary>
        [DataMember] private readonly DateTime? _ackTime;
        /// <summary> Логин пользователя, которы квитировал событие </summary>
        [DataMember] private readonly string _ackUserId;
        /// <summary> Комментарий к событию </summary>
        [DataMember] private readonly string _comment;
        /// <summary> Предыдущее значение </summary>
        [DataMember] private double? _prevValue;
        /// <summary> Создание события </summary>
        public EventData(int rowNumber, int objectId, int eventType, double value,
            DateTime eventTime, DateTime receiptTime, int severity, bool ack,
            DateTime? ackTime = null, string ackUserId = null, string comment = null, double? prevValue = null)
        {
            // Every field is private and assigned only here, so one EventData never changes after
            // it is built; to change it, create a new one. Only _prevValue is not readonly, but
            // nothing in this struct writes to it again.
            _rowNumber = rowNumber;
            _objectId = objectId;
            _type = eventType;
            _value = value;
            _eventTime = eventTime;
            _receiptTime = receiptTime;
            _severity = severity;
            _ack = ack;
            // The acknowledgement time, user and comment default to null. So a caller can pass ack
            // true and still leave them null; nothing here checks that they agree.
            _ackTime = ackTime;
            _ackUserId = ackUserId;
            _comment = comment;
            _prevValue = prevValue;
        }

        /// <summary>
        /// The row number comes from the caller and is not checked. It is kept just as passed,
        /// whether or not it is unique.
        /// </summary>
        public int RowNumber { get { return _rowNumber; } }
        public int ObjectId { get { return _objectId; } }
        public double Value { get { return _value; } }
        public double? PrevValue { get { return _prevValue; } }
        public DateTime EventTime { get { return _eventTime; } }
        public DateTime ReceiptTime { get { return _receiptTime; } }
        /// <summary>
        /// The type is stored as a plain int for the data contract and cast back on every read. An
        /// int with no matching EventType member still comes through, as an unnamed enum value.
        /// </summary>
        public EventType Type { get { return (EventType)_type; } }
        public int Severity { get { return _severity; } }
        public bool Ack { get { return _ack; } }
        public DateTime? AckTime { get { return _ackTime; } }
        public string AckUserId { get { return _ackUserId; } }
        public string Comment { get { return _comment; } }        
    }
}
