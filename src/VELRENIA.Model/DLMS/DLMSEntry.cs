/*
 * Encodes a structure whose fields are arbitrary boxed values, writing the field count as one byte
 * and then each value with its own type tag, and rebuilding the list from those tags when reading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELRENIA.Model.DLMS
{
    using GuruxDLMS2;

    public class DLMSEntry
        : ISerializable
    {
        private System.Collections.Generic.List<object> _fields;

        public System.Collections.Generic.List<object> Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.Structure; } }

        public byte[] Serialize()
        {
            var buffer = new MemoryStream();
            // Fields starts out null, so it must be assigned or filled by Deserialize before this
            // is called.
            buffer.Append((byte)_fields.Count, ByteOrder.LoHi);
            foreach (var item in _fields)
            {
                buffer.Append(item.SerializeWithType(), ByteOrder.LoHi);
            }
            return buffer.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var mem = new MemoryStream(buffer);
            // Seeking from the start has the same effect as the other types' seek from Current on
            // a fresh stream.
            mem.Seek(offset, SeekOrigin.Begin);
            if (mem.ReadByte() != (int)DataType)
            {
                throw new FormatException("тип даных не равен структуре");
            }
            var count = mem.ReadByte();
            object data = null;
            // A new list replaces any previous one; each field is decoded by its tag into the
            // shared data variable and then added.
            _fields = new List<object>();
            for (; count>0; count--)
            {
                mem.Deserialize(ref data);
                _fields.Add(data);
            }
            return mem.Position - offset;
        }
    }
}
