/*
 * Defines two fixed-size DLMS values, a four-byte IP address and a six-byte logical name, plus
 * MemoryStream helpers used to encode and decode them. Each value converts to and from dotted text
 * through AsString. Serialize writes the value's body, and Deserialize(buffer, offset) reads it
 * back and returns how many bytes it consumed, so callers can step through a larger buffer.
 * Serialize does not write the leading DLMS type byte, but Deserialize requires that byte and
 * throws FormatException if it holds any other type. The stream helpers can reverse multi-byte
 * values so the caller chooses the byte order on the wire.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    /// <summary>
    /// Holds an IPv4-style address as four bytes, with the first dotted part in _a.
    /// </summary>
    public class IPAddress : ISerializable
    {
        private byte _a;
        private byte _b;
        private byte _c;
        private byte _d;
       
        #region ISerializable Members

        /// <summary>
        /// Deserialize checks the incoming type byte against this UINT32 tag.
        /// </summary>
        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.UINT32; }
        }

       
        public string AsString
        {
            get { return String.Format("{0}.{1}.{2}.{3}", _a, _b, _c, _d); }
            set
            {
                string[] parts = value.Split(new char[] { '.' });
                _a = Convert.ToByte(parts[0]);
                _b = Convert.ToByte(parts[1]);
                _c = Convert.ToByte(parts[2]);
                _d = Convert.ToByte(parts[3]);
            }
        }

        public byte[] Serialize()
        {
            return new byte[] { _a, _b, _c, _d };
        }

        public Int64 Deserialize(byte[] buffer, Int64 offset)
        {
            var stream = new MemoryStream(buffer);
            // The new stream starts at position 0, so seeking from Current by offset lands on the
            // absolute offset.
            stream.Seek(offset, SeekOrigin.Current);

            if (stream.ReadByte() != (byte)DLMS_DATA_TYPE.UINT32)
            {
                throw new FormatException("Тип данных не равен UInt32");
            }

            // ReadByteEx throws EndOfStreamException if the buffer ends before all four octets are
            // read.
            _a = stream.ReadByteEx();
            _b = stream.ReadByteEx();
            _c = stream.ReadByteEx();
            _d = stream.ReadByteEx();

            // On success this is 5: one tag byte plus four octets.
            return stream.Position - offset;
        }

        #endregion
    }

    /// <summary>
    /// Six-byte DLMS logical name shown as "A.B.C.D.E.F". The single bytes are marked XmlIgnore, so
    /// XML serialization carries only the AsString text.
    /// </summary>
    [Serializable]
    public class LogicalName : ISerializable, IEquatable<LogicalName>
    {
        [XmlIgnore]
        public byte A { get; private set; }
        [XmlIgnore]
        public byte B { get; private set; }
        [XmlIgnore]
        public byte C { get; private set; }
        [XmlIgnore]
        public byte D { get; private set; }
        [XmlIgnore]
        public byte E { get; private set; }
        [XmlIgnore]
        public byte F { get; private set; }
        
        public string AsString
        {
            get { return ToString(); }
            set
            {
                string[] items = value.Replace(',', '.').Split(new Char[] { '.' });
                if (items.Length != 6)
                {
                    throw new FormatException("Неверный формат строки логического имени: " + value);
                }
                A = Convert.ToByte(items[0]);
                B = Convert.ToByte(items[1]);
                C = Convert.ToByte(items[2]);
                D = Convert.ToByte(items[3]);
                E = Convert.ToByte(items[4]);
                F = Convert.ToByte(items[5]);
            }
        }

        /// <summary>
        /// A null name becomes an empty string, so string consumers never receive null.
        /// </summary>
        public static implicit operator string(LogicalName rhv)
        {
            if (rhv == null)
            {
                return string.Empty;
            }
            return rhv.ToString();
        }

        /// <summary>
        /// Null stays null rather than becoming an all-zero name; any other string goes through the
        /// AsString parser and can throw.
        /// </summary>
        public static implicit operator LogicalName(string rhv)
        {
            if (rhv == null)
            {
                return null;
            }
            return new LogicalName(rhv);
        }

        /// <summary>
        /// True for the all-zero name, which is also what the parameterless constructor and Clear
        /// produce.
        /// </summary>
        public bool Undefined
        {
            get { return (A == 0 && B == 0 && C == 0 && D == 0 && E == 0 && F == 0); }
        }

        #region Конструкторы

        public LogicalName()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="logicalName">Логическое имя в строковом представлении</param>
        public LogicalName(string logicalName)
        {
            AsString = logicalName;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="a">Группа</param>
        /// <param name="b">Канал измерения</param>
        /// <param name="c">Тип измеряемой величины (мощность, напряжение и т.д.)</param>
        /// <param name="d">Тип подсчитанного значения (усреднённые по времени данные, максимальный/минимальный)/ единица измерения и т.д.</param>
        /// <param name="e">Дробь</param>
        /// <param name="f">Группа</param>
        public LogicalName(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            A = a;
            B = b;
            C = c;
            D = d;
            E = e;
            F = f;
        }

        #endregion

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}.{4}.{5}", A, B, C, D, E, F);
        }

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.OCTET_STRING; }
        }

        public void Clear()
        {
            A = B = C = D = E = F = 0;
        }

        /// <summary>
        /// Writes the length byte 6 followed by the six bytes, seven bytes in all. The OCTET_STRING
        /// tag that Deserialize checks is not included.
        /// </summary>
        public byte[] Serialize()
        {
            return new byte[] { 6, A, B, C, D, E, F };
        }

        public Int64 Deserialize(byte[] buffer, Int64 offset)
        {
            // Needs the tag, the length and six bytes, 8 bytes from offset. For example, a 10-byte
            // buffer with offset 3 leaves 7 bytes and is rejected.
            if (buffer.Length - offset < 8)
            {
                throw new FormatException("Размер буфера меньше чем размер логического имени");
            }

            Int64 pos = offset;

            if (buffer[pos++] != (byte)DataType)
            {
                throw new FormatException("Тип данных в буфере не равен OctetString");
            }

            if (buffer[pos++] != 6) // 6 байт логического имени
            {
                throw new FormatException("Размер данных не равен размеру логического имени");
            }

            A = buffer[pos++];
            B = buffer[pos++];
            C = buffer[pos++];
            D = buffer[pos++];
            E = buffer[pos++];
            F = buffer[pos++];

            // Always 8 when it returns, which matches the size checked above.
            return 8;
        }

        /// <summary>
        /// Compares all six bytes; a null argument gives false.
        /// </summary>
        public bool Equals(LogicalName other)
        {
            return !ReferenceEquals(other, null) && A == other.A && B == other.B && C == other.C && D == other.D && E == other.E && F == other.F;
        }

        /// <summary>
        /// XOR of the six bytes, so names that Equals calls equal also get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return A.GetHashCode() ^ B.GetHashCode() ^ C.GetHashCode() ^ D.GetHashCode() ^ E.GetHashCode() ^ F.GetHashCode();
        }
    }

    /// <summary>
    /// Byte-level read and write helpers. LoHi keeps the byte order BitConverter produces and HiLo
    /// reverses it, so on a little-endian host LoHi means little-endian and HiLo means big-endian.
    /// </summary>
    public static class MemoryStreamExtensions
    {
        public static void Append(this MemoryStream stream, bool value)
        {
            stream.WriteByte(Convert.ToByte(value));
        }

        /// <summary>
        /// A single byte has no order, so byteOrder has no effect here.
        /// </summary>
        public static void Append(this MemoryStream stream, byte value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            stream.WriteByte(value);
        }

        public static void Append(this MemoryStream stream, sbyte value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            // The cast keeps the bit pattern, so -1 is written as 255.
            stream.WriteByte((byte)value);
        }

        /// <summary>
        /// For example, on a little-endian host 0x1234 is written as 34 12 with LoHi and as 12 34
        /// with HiLo.
        /// </summary>
        public static void Append(this MemoryStream stream, ushort value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            stream.Append(BitConverter.GetBytes(value), byteOrder);
        }

        public static void Append(this MemoryStream stream, short value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            stream.Append(BitConverter.GetBytes(value), byteOrder);
        }

        public static void Append(this MemoryStream stream, int value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            stream.Append(BitConverter.GetBytes(value), byteOrder);
        }
        public static void Append(this MemoryStream stream, UInt32 value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            stream.Append(BitConverter.GetBytes(value), byteOrder);
        }

        public static void Append(this MemoryStream stream, byte[] values, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            // Reverse builds a new array, so the caller's array is left unchanged.
            if (byteOrder == ByteOrder.HiLo)
            {
                values = values.Reverse().ToArray();
            }

            stream.Write(values, 0, values.Length);
        }

        /// <summary>
        /// Stream.ReadByte returns -1 at end of data. This method throws EndOfStreamException
        /// instead, so the end cannot be mistaken for byte 255.
        /// </summary>
        public static byte ReadByteEx(this MemoryStream stream)
        {
            int b = stream.ReadByte();

            if (b == -1)
            {
                throw new EndOfStreamException();
            }
            
            return (byte)b;
        }

        public static void Read(this MemoryStream stream, ref bool value)
        {
            // At end of stream ReadByte returns -1, which Convert.ToBoolean turns into true.
            value = Convert.ToBoolean(stream.ReadByte());
        }

        public static void Read(this MemoryStream stream, ref byte value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            // At end of stream Convert.ToByte(-1) throws OverflowException.
            value = Convert.ToByte(stream.ReadByte());
        }

        public static void Read(this MemoryStream stream, ref sbyte value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            // At end of stream the cast turns -1 into sbyte -1 without throwing.
            value = (sbyte)stream.ReadByte();
        }

        public static void Read(this MemoryStream stream, ref ushort value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            var data = new Byte[2];
            // The count that Stream.Read returns is not checked. If fewer bytes remain, the
            // missing ones stay zero and are still converted; the short, uint and int readers
            // below behave the same way.
            stream.Read(data, 0, 2);

            if (byteOrder == ByteOrder.HiLo)
            {
                data = data.Reverse().ToArray();
            }

            value = BitConverter.ToUInt16(data, 0);
        }

        public static void Read(this MemoryStream stream, ref short value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            var data = new Byte[2];
            stream.Read(data, 0, 2);

            if (byteOrder == ByteOrder.HiLo)
            {
                data = data.Reverse().ToArray();
            }

            value = BitConverter.ToInt16(data, 0);
        }

        public static void Read(this MemoryStream stream, ref uint value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            var data = new Byte[4];
            stream.Read(data, 0, 4);

            if (byteOrder == ByteOrder.HiLo)
            {
                // On a little-endian host, reversing before BitConverter reads big-endian wire
                // bytes, so 00 00 01 00 gives 256.
                data = data.Reverse().ToArray();
            }

            value = BitConverter.ToUInt32(data, 0);
        }

        public static void Read(this MemoryStream stream, ref int value, ByteOrder byteOrder = ByteOrder.LoHi)
        {
            var data = new Byte[4];
            stream.Read(data, 0, 4);

            if (byteOrder == ByteOrder.HiLo)
            {
                data = data.Reverse().ToArray();
            }

            value = BitConverter.ToInt32(data, 0);
        }
    }
}
