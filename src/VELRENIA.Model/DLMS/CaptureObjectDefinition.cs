/*
 * Describes one captured object as a four-field structure of CID, logical name, attribute index
 * and data index, and converts it to and from bytes. Serialize starts at the field count and
 * writes each field with its type tag, while Deserialize also checks a structure tag in front of
 * that count.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class CaptureObjectDefinition : ISerializable
    {
        private const int NumStructFields = 4;
        
        public UInt16 CID { get; set; }

        public LogicalName LogicalName { get; set; }

        public SByte AttributeIndex { get; set; }

        public UInt16 DataIndex { get; set; }

        public CaptureObjectDefinition(UInt16 cid, string ln, SByte att)
        {
            this.CID = cid;
            // Relies on the explicit string-to-LogicalName conversion.
            this.LogicalName = (LogicalName)ln;
            this.AttributeIndex = att;
            this.DataIndex = 0;
        }

        public CaptureObjectDefinition() { this.LogicalName = new LogicalName(); }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.Structure; } }

        public Byte[] Serialize()
        {
            var buffer = new MemoryStream();
            buffer.Append((byte)NumStructFields, ByteOrder.LoHi);
            buffer.Append(CID.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(LogicalName.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(AttributeIndex.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(DataIndex.SerializeWithType(), ByteOrder.LoHi);
            return buffer.ToArray();
        }

        public long Deserialize(Byte[] buffer, long offset)
        {
            // An empty buffer consumes nothing and leaves the fields unchanged.
            if (!buffer.Any()) { return 0; }

            var mem = new MemoryStream(buffer);
            // A fresh stream starts at position 0, so this seek makes offset an absolute position.
            mem.Seek(offset, SeekOrigin.Current);

            if (mem.ReadByte() != (int)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

            if (mem.ReadByte() != NumStructFields)
            {
                throw new FormatException("Количество элементов структуры не равно " + NumStructFields.ToString(CultureInfo.InvariantCulture));
            }

            UInt16 data16 = 0;
            SByte data8 = 0;
            mem.Deserialize(ref data16);
            CID = data16;

            // LogicalName reads from the shared buffer and returns its length, so the stream is
            // moved past it before the attribute index is read.
            mem.Seek(LogicalName.Deserialize(buffer, mem.Position), SeekOrigin.Current);

            mem.Deserialize(ref data8);
            AttributeIndex = data8;

            mem.Deserialize(ref data16);
            DataIndex = data16;
            // Returns the bytes consumed from offset, which lets an enclosing array step to its
            // next element.
            return mem.Position - offset;
        }
    }
}
