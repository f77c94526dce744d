/*
 * Holds one activity-calendar day as a two-field DLMS structure: a UINT8 day id and a DLMSArray of
 * DayProfileAction entries. Serialize writes the count and both typed fields. Deserialize checks
 * the tags, reads the id, hands the rest to the array and adds the array's consumed length.
 */
using System;
using System.IO;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS.ActivityCalendarClasses
{
    public class DLMSDay : ISerializable
    {
        private const byte NumStructFields = 2;
        public Byte DayId { get; set; }

        public DLMSArray<DayProfileAction> DaySchedule { get; private set; }

        public DLMSDay()
        {
            DaySchedule = new DLMSArray<DayProfileAction>();
        }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        public byte[] Serialize()
        {
            var result = new MemoryStream();
            result.Append(NumStructFields);
            result.Append(DayId.SerializeWithType());
            result.Append(DaySchedule.SerializeWithType());
            return result.ToArray();
        }

        /// <summary>
        /// Unlike Serialize, this reads the STRUCTURE tag itself before the count. It returns the
        /// bytes consumed from offset: the tag, count, UINT8 tag and DayId take 4, so a 10-byte
        /// schedule array gives 14.
        /// </summary>
        public long Deserialize(byte[] buffer, long offset)
        {
            long currentOffset = offset;
            if (buffer[currentOffset] != (int) DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }
            currentOffset++;
            if (buffer[currentOffset] != NumStructFields)
            {
                throw new FormatException(string.Format("Количество элементов структуры не равно {0}", NumStructFields));
            }
            currentOffset++;
            if (buffer[currentOffset] != (int) DLMS_DATA_TYPE.UINT8)
            {
                throw new FormatException("Неверный формат данных");
            }
            currentOffset++;
            DayId = buffer[currentOffset++];
            currentOffset += DaySchedule.Deserialize(buffer, currentOffset);
            return currentOffset - offset;
        }


    }
}
