/*
 * Encodes and decodes the season and week entries of an activity calendar as DLMS structures. Each
 * class writes a one-byte field count, then its fields serialized with their type tags. Reading
 * back checks for a structure tag and the same count, then reads the fields in the same fixed
 * order. It returns the number of bytes consumed, so a caller can step through an array of
 * entries. Serialize writes no structure tag itself; DataType reports STRUCTURE for that purpose.
 */
using System;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GuruxDLMS2;
using VELRENIA.Model.DLMS.ActivityCalendarClasses;

namespace VELRENIA.Model.DLMS.ActivityCalendarClasses
{
    public class DLMSSeason : ISerializable
    {
        const byte NumStructFields = 3;

        public OctetString SeasonProfileName { get; set; }
        public OctetDateTime SeasonStart { get; set; }
        public OctetString WeekName { get; set; }

        public DLMSSeason()
        {
            this.SeasonProfileName = new OctetString();
            this.SeasonStart = new OctetDateTime();
            this.WeekName = new OctetString();
        }

        #region ISerializable
        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        /// <summary>
        ///Структура записи сезона и длина структуры
        /// </summary>
        public byte[] Serialize()
        {
            MemoryStream memoryStream =  new MemoryStream();

            memoryStream.Append(NumStructFields, ByteOrder.LoHi);
            memoryStream.Append(this.SeasonProfileName.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.SeasonStart.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.WeekName.SerializeWithType(), ByteOrder.LoHi);

            return memoryStream.ToArray();
        }

        /// <summary>
        /// Advances a running position from offset, adding two header bytes and then each field's
        /// returned length. For example, offset 10 with fields of 5, 14 and 5 bytes ends at 36, so
        /// 26 is returned. The header bytes are read by direct indexing, so a buffer too short for
        /// them throws IndexOutOfRangeException.
        /// </summary>
        public long Deserialize(byte[] buffer, long offset)
        {

            long readedLength = offset;

            if (buffer[readedLength] != (char) DataType)
                throw new FormatException("Тип данных не равен структуре");
            readedLength++;

            if (buffer[readedLength] != NumStructFields)
                throw new FormatException(
                    string.Format("Количество элементов структуры не равно {0}", NumStructFields));
            readedLength++;

            readedLength += this.SeasonProfileName.Deserialize(buffer, readedLength);
            readedLength += this.SeasonStart.Deserialize(buffer, readedLength);
            readedLength += this.WeekName.Deserialize(buffer, readedLength);

            return readedLength - offset;
        }
        #endregion
    }

    /// <summary>
    /// Holds one week entry: a name plus one byte per weekday, all of them zero after construction.
    /// </summary>
    public class DLMSWeek : ISerializable
    {
        const byte NumStructFields = 8;

        public OctetString WeekName { get; set; }
        public byte Monday { get; set; }
        public byte Tuesday { get; set; }
        public byte Wednesday { get; set; }
        public byte Thursday { get; set; }
        public byte Friday { get; set; }
        public byte Saturday { get; set; }
        public byte Sunday { get; set; }

        public DLMSWeek()
        {
            this.WeekName = new OctetString();
            Monday = 0;
            Tuesday = 0;
            Wednesday = 0;
            Thursday = 0;
            Friday = 0;
            Saturday = 0;
            Sunday = 0;
        }

        #region ISerializable
        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        /// <summary>
        ///Структура записи недели и длина структуры
        /// </summary>
        public byte[] Serialize()
        {
            MemoryStream memoryStream = new MemoryStream();

            // The append order here defines the layout that Deserialize reads back: the name
            // first, then Monday through Sunday.
            memoryStream.Append(NumStructFields, ByteOrder.LoHi);
            memoryStream.Append(this.WeekName.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Monday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Tuesday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Wednesday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Thursday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Friday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Saturday.SerializeWithType(), ByteOrder.LoHi);
            memoryStream.Append(this.Sunday.SerializeWithType(), ByteOrder.LoHi);

            return memoryStream.ToArray();
        }

        /// <summary>
        /// Reads through a MemoryStream positioned at offset. ReadByte returns -1 at the end of the
        /// buffer, which fails the header checks and raises FormatException. WeekName.Deserialize
        /// returns a length, so it is applied relative to the current position with
        /// SeekOrigin.Current.
        /// </summary>
        public long Deserialize(byte[] buffer, long offset)
        {
            MemoryStream reader = new MemoryStream(buffer);
            reader.Seek(offset, SeekOrigin.Begin);
            if (reader.ReadByte() != (char)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (reader.ReadByte() != NumStructFields)
                throw new FormatException(
                    string.Format("Количество элементов структуры не равно {0}", NumStructFields));
            reader.Seek(WeekName.Deserialize(buffer, reader.Position), SeekOrigin.Current);

            // The seven day bytes must be read in the same Monday-to-Sunday order Serialize writes
            // them, and one scratch variable is reused for each day.
            byte deserializationResult = 0;
            reader.Deserialize(ref deserializationResult);
            Monday = deserializationResult; 
            reader.Deserialize(ref deserializationResult);
            Tuesday = deserializationResult; 
            reader.Deserialize(ref deserializationResult);
            Wednesday = deserializationResult; 
            reader.Deserialize(ref deserializationResult);
            Thursday = deserializationResult; 
            reader.Deserialize(ref deserializationResult);
            Friday = deserializationResult;
            reader.Deserialize(ref deserializationResult);
            Saturday = deserializationResult;
            reader.Deserialize(ref deserializationResult);
            Sunday = deserializationResult;

            // Returns the length consumed relative to offset, the same convention
            // DLMSSeason.Deserialize follows.
            return reader.Position - offset;
        }
        #endregion

    }
}
