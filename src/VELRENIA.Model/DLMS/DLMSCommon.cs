/*
 * Supplies three encodable values and the variable-length count the arrays use. CurrentTariff is a
 * two-byte octet string holding an unused byte and a tariff number, DLMSLength is the untagged
 * length prefix in one- or multi-byte form, and Ethernet is a nine-field structure of three
 * addresses, four ports, an idle timeout and an activity flag. Each Serialize writes the content
 * after the tag, and each tagged type's Deserialize checks the tag and returns the bytes consumed
 * so callers can step through one buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class CurrentTariff : ISerializable
    {
        const int _length = 2;
        /// <summary>
        /// Both bytes have private setters, so they change only through Deserialize.
        /// </summary>
        public Byte Number { get; private set; }
        public Byte Unused { get; private set; }
        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.OctetString; } }

        public Byte[] Serialize()
        {

            var buffer = new MemoryStream();
            // Writes the octet-string length 2, then the unused byte before the number, matching
            // the read order in Deserialize.
            buffer.Append((byte)_length, ByteOrder.LoHi);
            buffer.Append(DLMSExtentions.Serialize(Unused), ByteOrder.LoHi);
            buffer.Append(DLMSExtentions.Serialize(Number), ByteOrder.LoHi);


            return buffer.ToArray();
        }

        public long Deserialize(Byte[] buffer, long offset)
        {
            // There is no empty-buffer shortcut: an empty or truncated buffer makes ReadByte
            // return -1, which fails the tag or length check with a FormatException.
            var mem = new MemoryStream(buffer);
            mem.Seek(offset, SeekOrigin.Current);

            if (mem.ReadByte() != (int)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

            if (mem.ReadByte() != _length)
            {
                throw new FormatException("Количество элементов структуры не равно " + _length);
            }



            // Checks that both payload bytes remain after the tag and length.
            if (buffer.Length - mem.Position < _length)
            {
                throw new FormatException("Неверный реальный размер структуры");
            }



            Unused = (byte)mem.ReadByte();
            Number = (byte)mem.ReadByte();

            // Consumes 4 bytes: tag, length and the two payload bytes.
            return mem.Position - offset;
        }
    }

    /// <summary>
    /// Encodes counts below 0x80 in one byte, and larger ones as 0x80 plus the number of following
    /// bytes, then those bytes high first.
    /// </summary>
    public class DLMSLength : ISerializable
    {
        public int Value { get; set; }
        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.None; } }

        public Byte[] Serialize()
        {
            List<Byte> result = new List<byte>();
            if (Value < 0x80)
                result.Add((byte)Value);
            else
            {
                // Always uses two following bytes: 300 becomes 0x82 0x01 0x2C.
                result.Add(0x80 + 2);
                result.Add((byte)(Value >> 8 & 0xff));
                result.Add((byte)(Value & 0xff));
            }
            return result.ToArray();
        }

        public long Deserialize(Byte[] buffer, long offset)
        {
            // The first byte is either the whole value or 0x80 plus a byte count; an offset past
            // the buffer end throws IndexOutOfRangeException.
            Value = buffer[offset];
            if (Value < 0x80) return 1;

            var Length = Value - 0x80;
            // More than four length bytes, or fewer bytes left than announced, is rejected.
            if (Length > sizeof(int) || buffer.Length - offset - 1 < Length)
            {
                throw new FormatException("Неверная длина данных");
            }
            long value = 0;
            for (var j = 0; j < Length; j++)
            {
                // Big-endian accumulation: 0x82 0x01 0x2C gives 1 * 256 + 44 = 300 and returns 3,
                // while 0x80 alone gives 0 and returns 1.
                value = value * 256 + buffer[offset + j + 1];
            }
            // Four bytes can exceed int range, e.g. 0x84 0xFF 0xFF 0xFF 0xFF, so the long result
            // is checked before narrowing.
            if (value > int.MaxValue)
            {
                throw new FormatException("Неверная длина данных");
            }
            Value = (int)value;
            return Length + 1;
        }
    }

    public class Ethernet : ISerializable
    {
        /// <summary>
        /// The three address objects are created once and filled in place by Deserialize, and only
        /// getters expose them.
        /// </summary>
        private readonly IPAddress _ipAddress = new IPAddress();

        private readonly IPAddress _netMask = new IPAddress();

        private readonly IPAddress _defaultGateway = new IPAddress();

        private UInt16 _port1;

        private UInt16 _port2;

        private UInt16 _port3;

        private UInt16 _port4;

        private UInt16 _idleTimeout;

        private Byte _activity;

        public IPAddress IPAddress { get { return _ipAddress; } }

        public IPAddress NetMask { get { return _netMask; } }

        public IPAddress DefaultGateway { get { return _defaultGateway; } }

        public UInt16 Port1 { get { return _port1; } set { _port1 = value; } }

        public UInt16 Port2 { get { return _port2; } set { _port2 = value; } }

        public UInt16 Port3 { get { return _port3; } set { _port3 = value; } }

        public UInt16 Port4 { get { return _port4; } set { _port4 = value; } }

        public UInt16 IdleTimeout { get { return _idleTimeout; } set { _idleTimeout = value; } }

        /// <summary>
        /// Stored as a byte: true writes 1, and any nonzero byte read back counts as true.
        /// </summary>
        public bool Activity { get { return _activity != 0; } set { _activity = (byte)(value ? 1 : 0); } }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.Structure; } }

        public Byte[] Serialize()
        {
            var buffer = new MemoryStream();
            buffer.Append((byte)9, ByteOrder.LoHi);   // 9 - количество элементов структуры
            buffer.Append(_ipAddress.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_netMask.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_defaultGateway.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_port1.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_port2.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_port3.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_port4.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_idleTimeout.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(_activity.SerializeWithType(), ByteOrder.LoHi);

            return buffer.ToArray();
        }

        public long Deserialize(Byte[] buffer, long offset)
        {
            if (!buffer.Any()) { return 0; }
            var mem = new MemoryStream(buffer);
            mem.Seek(offset, SeekOrigin.Current);

            if (mem.ReadByte() != (int)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

            if (mem.ReadByte() != 9) // ожидается 9 элементов структуры
            {
                throw new FormatException("Количество элементов структуры не равно 9");
            }

            // Fields are read in exactly the order Serialize writes them; each address returns its
            // size so the stream skips past it.
            mem.Seek(IPAddress.Deserialize(buffer, mem.Position), SeekOrigin.Current);
            mem.Seek(NetMask.Deserialize(buffer, mem.Position), SeekOrigin.Current);
            mem.Seek(DefaultGateway.Deserialize(buffer, mem.Position), SeekOrigin.Current);
            mem.Deserialize(ref _port1);
            mem.Deserialize(ref _port2);
            mem.Deserialize(ref _port3);
            mem.Deserialize(ref _port4);
            mem.Deserialize(ref _idleTimeout);
            mem.Deserialize(ref _activity);

            return mem.Position - offset;
        }
    }

}
