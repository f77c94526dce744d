/*
 * Carries a pair of UInt16 indices as a two-field DLMS structure. Serialize writes the count plus
 * the typed values, and Deserialize reads them back after checking the structure tag and count.
 */
using System;
using System.IO;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS.Schedule
{
    public class DeleteMethodStruct : ISerializable
    {
        private const byte ItemCount = 2;
        public UInt16 FirstIndex { get; set; }

        public UInt16 LastIndex { get; set; }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        public byte[] Serialize()
        {
            MemoryStream ms = new MemoryStream();
            ms.Append(ItemCount);
            ms.Append(FirstIndex.SerializeWithType());
            ms.Append(LastIndex.SerializeWithType());
            return ms.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            MemoryStream ms = new MemoryStream(buffer);
            // The stream is new, so seeking from Current lands at offset from the start of the
            // buffer.
            ms.Seek(offset, SeekOrigin.Current);
            var type = ms.ReadByteEx();
            if (type != (byte)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }
            if (ms.ReadByte() != ItemCount)
            {
                throw new FormatException(string.Format("Количество элементов структуры не равно {0}", ItemCount));
            }
            UInt16 index = 0;
            // Both indices are typed UInt16 values, as Serialize writes them (big-endian).
            ms.Deserialize(ref index);
            FirstIndex = index;
            ms.Deserialize(ref index);
            LastIndex = index;
            // Bytes consumed from offset, the two header bytes included, so the caller can advance
            // past the whole structure.
            return ms.Position - offset;
        }
    }
}
