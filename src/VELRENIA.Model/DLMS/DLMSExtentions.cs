/*
 * Converts between .NET values and DLMS tagged encoding in both directions. For writing, DLMSType
 * picks the tag, Serialize produces the value bytes, and SerializeWithType joins them as tag then
 * value; a value that implements ISerializable supplies its own tag and bytes. For reading, the
 * MemoryStream overloads take one tag byte and then a value, either into an object whose type
 * follows from the tag or into a typed variable whose expected tag must match. The generic
 * Deserialize passes buffer and offset on to an ISerializable. ToNetType maps a tag to the .NET
 * type used for it.
 */
using System;
using System.Linq;
using System.Text;

namespace VELRENIA.Model.DLMS
{
    using GuruxDLMS2;
    using System.IO;

    /// <summary>
    /// Conversions between .NET values and DLMS typed encoding. Multi-byte integers are written
    /// big-endian.
    /// </summary>
    public static class DLMSExtentions
    {
        /// <summary>
        /// This only maps types and reads nothing. The three date and time tags all map to
        /// DateTime. Any tag not listed, such as Array or Structure, throws NotSupportedException
        /// with the tag name as its message.
        /// </summary>
        public static Type ToNetType(this DLMS_DATA_TYPE type)
        {
            switch (type)
            {
                case DLMS_DATA_TYPE.Boolean: return typeof(bool);
                case DLMS_DATA_TYPE.DateTime:
                case DLMS_DATA_TYPE.Date:
                case DLMS_DATA_TYPE.Time: return typeof(DateTime);
                case DLMS_DATA_TYPE.Float32: return typeof(float);
                case DLMS_DATA_TYPE.Float64: return typeof(double);
                case DLMS_DATA_TYPE.Int16: return typeof(Int16);
                case DLMS_DATA_TYPE.Int32: return typeof(Int32);
                case DLMS_DATA_TYPE.Int64: return typeof(Int64);
                case DLMS_DATA_TYPE.Int8: return typeof(sbyte);
                case DLMS_DATA_TYPE.String: return typeof(string);
                case DLMS_DATA_TYPE.UInt16: return typeof(UInt16);
                case DLMS_DATA_TYPE.UInt32: return typeof(UInt32);
                case DLMS_DATA_TYPE.UInt64: return typeof(UInt64);
                case DLMS_DATA_TYPE.UInt8: return typeof(Byte);
                default: throw new NotSupportedException(String.Format("{0}", type));
            }
        }

        /// <summary>
        /// Each non-generic overload returns a fixed tag and ignores the value. The compiler
        /// chooses the overload from the static type of the argument.
        /// </summary>
        public static DLMS_DATA_TYPE DLMSType(this Boolean value)
        {
            return DLMS_DATA_TYPE.Boolean;
        }

        public static DLMS_DATA_TYPE DLMSType(this Byte value)
        {
            return DLMS_DATA_TYPE.UInt8;
        }

        public static DLMS_DATA_TYPE DLMSType(this SByte value)
        {
            return DLMS_DATA_TYPE.Int8;
        }

        public static DLMS_DATA_TYPE DLMSType(this Int16 value)
        {
            return DLMS_DATA_TYPE.Int16;
        }

        public static DLMS_DATA_TYPE DLMSType(this UInt16 value)
        {
            return DLMS_DATA_TYPE.UInt16;
        }

        public static DLMS_DATA_TYPE DLMSType(this Int32 value)
        {
            return DLMS_DATA_TYPE.Int32;
        }

        public static DLMS_DATA_TYPE DLMSType(this UInt32 value)
        {
            return DLMS_DATA_TYPE.UInt32;
        }

        /// <summary>
        /// The tag comes from the object itself, so DLMSArray gives Array, Ethernet gives Structure
        /// and DLMSLength gives None.
        /// </summary>
        public static DLMS_DATA_TYPE DLMSType(this ISerializable value)
        {
            return value.DataType;
        }

        /// <summary>
        /// Checked at run time so that generic callers reach the right overload; ISerializable is
        /// checked first. Any other type throws.
        /// </summary>
        public static DLMS_DATA_TYPE DLMSType<T>(this T value)
        {
            // Each Convert call yields the exact primitive type, so the call binds to the matching
            // non-generic overload and does not recurse into this generic method.
            if (value is ISerializable) { return (value as ISerializable).DataType; }
            if (value is Boolean) { return Convert.ToBoolean(value).DLMSType(); }
            if (value is Byte) { return Convert.ToByte(value).DLMSType(); }
            if (value is SByte) { return Convert.ToSByte(value).DLMSType(); }
            if (value is UInt16) { return Convert.ToUInt16(value).DLMSType(); }
            if (value is Int16) { return Convert.ToInt16(value).DLMSType(); }
            if (value is Int32) { return Convert.ToInt32(value).DLMSType(); }
            if (value is UInt32) { return Convert.ToUInt32(value).DLMSType(); }
            // Types outside the listed ones, such as long, float or string, end here with no
            // message.
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Produces the value bytes only, without a type tag. The order of the checks matches
        /// DLMSType.
        /// </summary>
        public static Byte[] Serialize<T>(T value)
        {
            // For an ISerializable this is its own Serialize output, which for DLMSArray starts
            // with the count prefix and for CurrentTariff with the length byte.
            if (value is ISerializable) { return (value as ISerializable).Serialize(); }
            if (value is Boolean) { return Serialize(Convert.ToBoolean(value)); }
            if (value is Byte) { return Serialize(Convert.ToByte(value)); }
            if (value is SByte) { return Serialize(Convert.ToSByte(value)); }
            if (value is UInt16) { return Serialize(Convert.ToUInt16(value)); }
            if (value is Int16) { return Serialize(Convert.ToInt16(value)); }
            if (value is Int32) { return Serialize(Convert.ToInt32(value)); }
            if (value is UInt32) { return Serialize(Convert.ToUInt32(value)); }
            throw new InvalidOperationException();
        }


        public static Byte[] Serialize(ISerializable item)
        {
            return item.Serialize();
        }

        public static Byte[] Serialize(Boolean item)
        {
            // Convert.ToByte turns true into 1 and false into 0, so a Boolean is always one byte.
            return new Byte[] { Convert.ToByte(item) };
        }

        public static Byte[] Serialize(this Byte item)
        {
            return new Byte[] { item };
        }

        public static Byte[] Serialize(SByte item)
        {
            // The cast keeps the two's-complement bits, so -1 is written as FF.
            return new byte[] { (byte)item };
        }

        public static Byte[] Serialize(this UInt16 item)
        {
            // BitConverter gives little-endian bytes on the usual hosts; reversing them gives
            // big-endian, for example 0x1234 becomes 12 34.
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }

        public static Byte[] Serialize(this Int16 item)
        {
            // Example: -2 becomes FF FE.
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }

        public static Byte[] Serialize(Int32 item)
        {
            // Example: 0x01020304 becomes 01 02 03 04, most significant byte first.
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }

        public static Byte[] Serialize(UInt32 item)
        {
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }


        /// <summary>
        /// Writes the type tag byte followed by the value bytes, for example UInt16 5 becomes 12 00
        /// 05.
        /// </summary>
        public static Byte[] SerializeWithType<T>(this T item)
        {
            var buffer = new MemoryStream();
            buffer.Append((Byte)item.DLMSType(), ByteOrder.LoHi);
            // Serialize is called through its generic overload, so the value's type is tested
            // again at run time. For Ethernet this gives the Structure tag, then the count 9, then
            // nine fields that each carry their own tag.
            buffer.Append(Serialize(item), ByteOrder.LoHi);
            return buffer.ToArray();
        }


        /// <summary>
        /// Only ISerializable values can be parsed; plain values must use the MemoryStream
        /// overloads.
        /// </summary>
        public static long Deserialize<T>(this T item, byte[] buffer, long offset)
        {
            if (item is ISerializable)
            {
                // The result is the number of bytes consumed from offset, as the element reports
                // it. DLMSArray moves its stream forward by this amount after each complex
                // element.
                return (item as ISerializable).Deserialize(buffer, offset);
            }
            throw new InvalidOperationException("Неподдерживаемый тип");
        }

        /// <summary>
        /// Reads one tagged scalar or string. Octet strings and strings here take only a one-byte
        /// length; the long form is not supported.
        /// </summary>
        public static void Deserialize(this MemoryStream stream, ref object data)
        {
            // The tag byte is consumed before the switch, so each case reads only the value that
            // follows it.
            var type = (DLMS_DATA_TYPE)stream.ReadByte();
            switch (type)
            {
                case DLMS_DATA_TYPE.Boolean:
                    {
                        bool value = false;
                        stream.Read(ref value);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.Int16:
                    {
                        Int16 value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.UInt16:
                    {
                        UInt16 value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.Int32:
                    {
                        Int32 value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.UInt32:
                    {
                        UInt32 value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.Int8:
                    {
                        sbyte value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.UInt8:
                    {
                        Byte value = 0;
                        stream.Read(ref value, ByteOrder.HiLo);
                        data = value;
                        break;
                    }
                case DLMS_DATA_TYPE.OctetString:
                    {
                        // The length is a single byte, so at most 255 bytes are read. If the
                        // stream is already at its end, ReadByte returns -1 and creating the array
                        // throws OverflowException. Stream.Read can return fewer bytes than
                        // requested, and in that case the rest of the array stays zero.
                        var bytes = new Byte[stream.ReadByte()];
                        stream.Read(bytes, 0, bytes.Length);
                        data = bytes;
                        break;
                    }
                case DLMS_DATA_TYPE.String:
                    {
                        var bytes = new Byte[stream.ReadByte()];
                        stream.Read(bytes, 0, bytes.Length);
                        // Each byte is decoded as ASCII, so bytes above 0x7F become '?'.
                        data = System.Text.Encoding.ASCII.GetString(bytes);
                        break;
                    }
                default:
                    throw new InvalidCastException(String.Format("Чтение данных типа {0} - не поддерживается", type));
            }
        }

        /// <summary>
        /// Each typed overload first checks that the tag byte matches the expected type, then reads
        /// a big-endian value.
        /// </summary>
        public static void Deserialize(this MemoryStream stream, ref bool data)
        {
            // On a tag mismatch, data keeps its old value and FormatException is thrown with no
            // message. Ethernet.Deserialize uses these overloads field by field, so a field of the
            // wrong type stops the whole structure.
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.Boolean)
            {
                throw new FormatException();
            }
            stream.Read(ref data);
        }

        public static void Deserialize(this MemoryStream stream, ref byte data)
        {
            // UInt8 has a one-byte value, so the byte order argument makes no difference to the
            // result.
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.UInt8)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }

        public static void Deserialize(this MemoryStream stream, ref sbyte data)
        {
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.Int8)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }

        /// <summary>
        /// Example: the tag 12 followed by 00 05 sets data to 5. This is the reverse of
        /// SerializeWithType for UInt16.
        /// </summary>
        public static void Deserialize(this MemoryStream stream, ref UInt16 data)
        {
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.UInt16)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }

        /// <summary>
        /// Int16 uses its own tag, so a UInt16 on the wire fails here even when its value would
        /// fit.
        /// </summary>
        public static void Deserialize(this MemoryStream stream, ref Int16 data)
        {
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.Int16)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }

        public static void Deserialize(this MemoryStream stream, ref UInt32 data)
        {
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.UInt32)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }

        /// <summary>
        /// Four value bytes follow the tag. For example, 00 00 01 00 gives 256.
        /// </summary>
        public static void Deserialize(this MemoryStream stream, ref Int32 data)
        {
            if (stream.ReadByteEx() != (byte)DLMS_DATA_TYPE.Int32)
            {
                throw new FormatException();
            }
            stream.Read(ref data, ByteOrder.HiLo);
        }
    }
}
