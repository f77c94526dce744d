/*
 * Wraps a string held as raw bytes in the platform's default encoding, optionally fixed to a set
 * length. The AsString setter truncates or pads with NULs to that length, and the getter strips
 * NULs. Serialize writes a one-byte length and then the bytes, and Deserialize accepts a STRING or
 * an OCTET_STRING tag.
 */
using System;
using System.IO;
using System.Text;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class VisibleString : ISerializable
    {
        /// <summary>
        /// 0 means variable length, and any positive value fixes the length that the AsString
        /// setter produces.
        /// </summary>
        private int _fixedSize;

        public byte[] Bytes { get; set; }

        public string AsString
        {
            get
            {
                if (Bytes == null)
                {
                    return string.Empty;
                }

                return Encoding.Default.GetString(Bytes).Replace("\0","");
            }
            set
            {
                var s = value;
                // The limit counts characters, not bytes, so an encoding that uses several bytes
                // per character yields more bytes than _fixedSize.
                if (_fixedSize > 0)
                {
                    if (s.Length > _fixedSize)
                    {
                        s = s.Substring(0, _fixedSize);
                    }
                    else if (s.Length < _fixedSize)
                    {
                        s = s.PadRight(_fixedSize, '\0');
                    }
                }

                Bytes = Encoding.Default.GetBytes(s);
            }
        }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRING; } }

        public VisibleString()
        {
            _fixedSize = 0;
        }

        public VisibleString(uint fixedSize)
        {
            _fixedSize = (int) fixedSize;
            Bytes = new byte[_fixedSize];
        }
        
        public byte[] Serialize()
        {
            var result = new MemoryStream();
            if (Bytes == null || Bytes.Length == 0)
            {
                result.Append((byte) 0);
            }
            else
            {
                result.Append((byte) Bytes.Length);
                result.Append(Bytes);
            }
            return result.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var result = new MemoryStream(buffer);
            result.Seek(offset, SeekOrigin.Current);

            // Reset first so that a read throwing on the tag leaves an empty value rather than the
            // old one.
            Bytes = new byte[0];

            var type = result.ReadByteEx();
            if (type != (byte)DataType && type != (byte)DLMS_DATA_TYPE.OCTET_STRING)
            {
                throw new FormatException("Тип данных не равен строке");
            }

            var len = result.ReadByteEx();
            // The fixed size is not applied here: Bytes takes whatever length arrives, and a zero
            // length keeps the empty array.
            if (len > 0)
            {
                var data = new byte[len];
                result.Read(data, 0, len);
                Bytes = data;
            }

            return result.Position - offset;
        }
    }
}
