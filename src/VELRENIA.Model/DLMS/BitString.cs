/*
 * Holds a DLMS bit-string value as raw bytes. It writes the value as a length byte followed by the
 * bytes, and reads it back from a buffer. Reading expects a data-type byte, then a length byte,
 * then the payload. It also views the bytes as an int, short or byte.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using GuruxDLMS2;
namespace VELRENIA.Model.DLMS
{
    public class BitString : ISerializable
    {
        public Byte[] Bytes { get; set; }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.BitString; } }

        public byte[] Serialize()
        {
            var buffer = new MemoryStream();
            // Null and empty arrays both encode as a single zero length byte.
            if (Bytes == null || Bytes.Length == 0)
            {
                buffer.Append((byte)0, ByteOrder.LoHi);
            }
            else
            {
                buffer.Append((byte)Bytes.Length, ByteOrder.LoHi);
                buffer.Append(Bytes, ByteOrder.LoHi);
            }
            return buffer.ToArray();
        }
        public long Deserialize(byte[] buffer, long offset)
        {
            var ms = new MemoryStream(buffer);
            // A new stream starts at position 0, so seeking from Current lands exactly on offset.
            ms.Seek(offset, SeekOrigin.Current);
            Bytes = new byte[0];
            if (ms.ReadByteEx() != (byte)DLMS_DATA_TYPE.BitString)
            {
                throw new FormatException("Тип данных не равен BitString");
            }
            byte len = ms.ReadByteEx();
            if (len > 0)
            {
                var val = new byte[len];
                ms.Read(val, 0, len);
                Bytes = val;
            }
            // Returns the bytes consumed from offset: type byte, length byte and payload, e.g. 1 +
            // 1 + 3 = 5 for a three-byte value.
            return ms.Position - offset;
        }
        public int AsInt
        {
            // Reversing stores the bytes opposite to the machine's order, so on a little-endian
            // host setting 1 gives {0,0,0,1}. BitConverter needs at least four bytes here.
            get { return BitConverter.ToInt32(Bytes.Reverse().ToArray(), 0); }
            set { Bytes = BitConverter.GetBytes(value).Reverse().ToArray(); }
        }

        public short AsShort
        {
            get { return BitConverter.ToInt16(Bytes.Reverse().ToArray(), 0); }
            set { Bytes = BitConverter.GetBytes(value).Reverse().ToArray(); }
        }

        public byte AsByte 
        { 
            get
                {
                    // An empty array reads as 0 rather than throwing.
                    return Bytes.Any() ? Bytes[0] : (byte)0;
                }
            set
                {
                    Bytes = new byte[] { value };
                }
        }
    }
}
