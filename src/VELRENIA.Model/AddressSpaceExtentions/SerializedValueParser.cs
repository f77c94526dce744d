/*
 * Converts property values between byte arrays and instances of T by handing two static converters
 * to the PropertyValueParser base: reading deserializes the blob into a new T from offset 0, and
 * writing calls SerializeWithType.
 */
using System;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model.AddressSpaceExtentions
{
    /// <summary> парсит массив байт в заданную структуру </summary>
    public class SerializedValueParser<T> : PropertyValueParser where T: ISerializable, new()
    {

        #region Constructors

        public SerializedValueParser() : base(FromBytes, ToBytes)
        {
        }
        
        #endregion

        private static object FromBytes(object source)
        {
            var blob = source as Byte[];
            // Null or any input that is not a byte array reads as null instead of throwing.
            if (blob == null)
                return null;
            var dataObject = new T();
            dataObject.Deserialize(blob, 0);
            return dataObject;
        }
        
        private static object ToBytes(object source)
        {
            if (source == null)
                return null;
            if (!(source is T))
                throw new Exception(string.Format("Неверное значение {0}, ожидается тип {1}", source, typeof(T)));
            return ((T)source).SerializeWithType();
        }
    }
}
