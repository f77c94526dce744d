/*
 * Encodes one day-profile action as a three-field DLMS structure: start time, script logical name
 * and a UInt16 script selector. Each field is written with its type tag. Deserialize reads them
 * back in the same order and lets the time and name objects parse themselves and report their
 * lengths.
 */
using System;
using System.IO;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS.ActivityCalendarClasses
{
    public class DayProfileAction : ISerializable
    {
        private const byte NumStructFields = 3;
        public OctetTime StartTime { get; set; }
        public LogicalName ScriptLogicalName { get; set; }
        public UInt16 ScriptSelector { get; set; }

        /// <summary>
        /// New actions start with a default OctetTime and a fixed logical name, and ScriptSelector
        /// stays 0.
        /// </summary>
        public DayProfileAction()
        { 
            StartTime = new OctetTime();
            ScriptLogicalName = new LogicalName("0.0.10.0.100.255");
        }
        
        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        public byte[] Serialize()
        {
            var result = new MemoryStream();
            result.Append(NumStructFields);
            result.Append(StartTime.SerializeWithType());
            result.Append(ScriptLogicalName.SerializeWithType());
            result.Append(ScriptSelector.SerializeWithType());
            return result.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var result = new MemoryStream(buffer);
            result.Seek(offset, SeekOrigin.Begin);
            if (result.ReadByte() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (result.ReadByte() != NumStructFields)
                throw new FormatException(string.Format("Количество элементов структуры не равно {0}",
                                                            NumStructFields));
            // Each nested Deserialize returns its consumed length, which is added to the stream
            // position with SeekOrigin.Current so the next read starts right after it.
            result.Seek(StartTime.Deserialize(buffer, result.Position), SeekOrigin.Current);
            result.Seek(ScriptLogicalName.Deserialize(buffer, result.Position), SeekOrigin.Current);
            UInt16 scriptSelector = 0;
            result.Deserialize(ref scriptSelector);
            ScriptSelector = scriptSelector;
            return result.Position - offset;
        }
    }
}
