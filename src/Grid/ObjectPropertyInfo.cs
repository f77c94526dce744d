using System;
using System.Runtime.Serialization;

namespace Grid
{
    /// <summary>
    /// Значения свойства при добавлении объектов в конфигурацию
    /// </summary>
    [Serializable, DataContract]
    public struct ObjectPropertyInfo
    {
        /// <summary>
        /// The type is stored as an int and the quality as a nullable int, and both are cast back
        /// to their enums in the getters, so the serialized contract holds only plain numbers.
        /// </summary>
        [DataMember]
        readonly int _type;
        [DataMember]
        readonly object _value;
        [DataMember]
        readonly DateTime? _time;
        [DataMember]
        readonly int? _quality;

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        /// <param name="type">Тип свойства</param>
        /// <param name="value">Значение</param>
        public ObjectPropertyInfo(PropertyType type, object value)
        {
            _type = (int)type;
            _value = value;
            // In this constructor the time and quality are always null, which marks a value with
            // no time or quality attached.
            _time = null;
            _quality = null;
        }

        /// <summary>
        /// Создание экземпляра
        /// </summary>
        /// <param name="type">Тип свойства</param>
        /// <param name="value">Значение</param>
        /// <param name="time">Время назначения значения</param>
        /// <param name="quality">Качество значения</param>
        public ObjectPropertyInfo(PropertyType type, object value, DateTime time, Quality quality)
        {
            _type = (int)type;
            _value = value;
            _time = time;
            // Quality is cast to short first, so only values that fit in a short survive the round
            // trip through the Quality getter.
            _quality = (short)quality;
        }

        /// <summary>
        /// Тип
        /// </summary>
        public PropertyType Type { get { return (PropertyType)_type; } }
        /// <summary>
        /// Значение
        /// </summary>
        public object Value { get { return _value; } }
        /// <summary>
        /// Время назначения значения
        /// </summary>
        public DateTime? Time { get { return _time; } }
        /// <summary>
        /// Качество значения
        /// </summary>
        public Quality? Quality { get { return _quality != null ? (Quality?)(short)_quality.Value : null; } }
    }
}
