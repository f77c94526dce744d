/*
 * Packs the public fields of a struct that carry BitfieldLengthAttribute into one integer, low
 * bits first in the order reflection lists them, and then cuts that integer into four
 * little-endian bytes. Fields without the attribute take no bits.
 */
using System;
using System.Reflection;

namespace BitFieldUtils
{
    /// <summary>
    /// Gives the bit width a field takes when ToLong packs it. Only one such attribute is allowed
    /// per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class BitfieldLengthAttribute : Attribute
    {
        readonly uint _length; 

        public BitfieldLengthAttribute(uint length)
        {
            _length = length;
        }

        public uint Length
        {
            get { return _length; }
        }
    }

    /// <summary>
    /// Method allows convert struct, containing bit fields, to array of bytes
    /// </summary>
    internal static class PrimitiveConversion
    {
        public static long ToLong<T>(T t) where T : struct
        {
            long r = 0;
            int pos = 0;

            foreach (FieldInfo f in t.GetType().GetFields())
            {
                var attribs = f.GetCustomAttributes(typeof(BitfieldLengthAttribute), false);
                if (attribs.Length == 1)
                {
                    // The mask keeps the low "length" bits, so length 3 gives mask 0b111.
                    var length = ((BitfieldLengthAttribute)attribs[0]).Length;
                    long mask = 0;
                    for (int i = 0; i < length; ++i)
                        mask |= (long)1 << i;

                    // The cast from the boxed value works only for uint fields. Any other field
                    // type throws InvalidCastException here.
                    var v = (uint)f.GetValue(t);
                    // Example: field A with length 3 and value 5, then field B with length 4 and
                    // value 9, gives 5 | (9 << 3) = 77.
                    r |= (v & mask) << pos;

                    pos += (int)length;
                }
            }

            return r;
        }

        public static byte[] ToFourBytesArray<T>(this T t) where T : struct
        {
            var longResult = ToLong(t);

            // Only the low 32 bits are kept, least significant byte first, so bits packed past
            // position 31 are lost.
            return new[]
            {
                (byte)(longResult),
                (byte)(longResult >> 8),
                (byte)(longResult >> 16),
                (byte)(longResult >> 24),
            };
        }
    }
}
