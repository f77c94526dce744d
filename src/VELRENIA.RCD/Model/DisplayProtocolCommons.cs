/*
 * Builds checksums and two-byte fields for display protocol frames. AddCRC appends the byte that
 * GetCRC computes, which is the sum of every byte after the first, wrapping at 256.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VELRENIA.RCD.Model
{
    public  static class DisplayProtocolCommons
    {
       

        public static byte GetCRC(IList<byte> buffer, int length)
        {
            byte result = 0;
            // Index 0 is skipped and the sum wraps modulo 256. For example, bytes 02 10 F5 give
            // 0x10 + 0xF5 = 0x105, which stores as 05.
            for (var i = 1; i < length && i < buffer.Count; i++)
            {
                result += buffer[i];
            }
            return result;
        }

        public static List<byte> AddCRC(List<byte> buffer)
        {
            buffer.Add(GetCRC(buffer, buffer.Count));
            return buffer;
        }

        public static void SetTwoBytes(IList<byte> buffer, int startIndex, short bytes)
        {
            if (buffer.Count < startIndex + 2)
                throw new Exception("Буфер не поддготовлен");

            var val = BitConverter.GetBytes(bytes);

            // On a little-endian host val[1] is the high byte, so the value is written big-endian.
            buffer[startIndex] = val[1];
            buffer[startIndex+1] = val[0];
        }
    }
}
