/*
 * Encodes and decodes a DLMS profile-generic value as an eight-field structure: logical name,
 * captured entries, capture objects, capture period, sort method, sort object, entries in use and
 * profile entries. The constructor creates empty containers, a default sort object and the FIFO
 * sort method. Deserialize then decodes into those same instances and properties and returns the
 * bytes it consumed from the given offset, so an enclosing structure can continue after it.
 */
using System;
using System.IO;
using System.Linq;
using Common.Strings.Properties;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class ProfileGeneric : ISerializable
    {
        /// <summary>
        /// Logical name held as an OctetString; LogicalName reads and writes its text through
        /// Encoding.Default.
        /// </summary>
        private readonly OctetString _logicalName;

        public ProfileGeneric()
        {
            _logicalName = new OctetString();
            Buffer = new DLMSArray<DLMSEntry>();
            CaptureObjects = new DLMSArray<CaptureObjectDefinition>();
            SortingMethod = ProfileSortMethod.Fifo;
            SortObject = new CaptureObjectDefinition();
        }

        public string LogicalName { get { return _logicalName.AsString; } set { _logicalName.AsString = value; } }
        /// <summary>
        /// The private setters mean decoding fills the instances made in the constructor rather
        /// than replacing them.
        /// </summary>
        public DLMSArray<DLMSEntry> Buffer { get; private set; }
        public DLMSArray<CaptureObjectDefinition> CaptureObjects { get; private set; }
        public uint CapturePeriond { get; set; }
        public ProfileSortMethod SortingMethod { get; set; }
        public CaptureObjectDefinition SortObject { get; set; }
        public uint EntriesInUse { get; set; }
        public uint ProfileEntries { get; set; }

        private const int NumOfFields = 8;

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.Structure; }
        }

        public byte[] Serialize()
        {
            // As in the other structures, the element count is written first and SerializeWithType
            // adds the tag; the fields follow in the same order Deserialize reads them.
            var stream = new MemoryStream();
            stream.Append((byte)NumOfFields, ByteOrder.LoHi);
            stream.Append(_logicalName.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(Buffer.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(CaptureObjects.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(CapturePeriond.SerializeWithType(), ByteOrder.LoHi);
            // The sort method goes out as an ENUM tag followed by its single byte, matching the
            // two reads in Deserialize.
            stream.WriteByte((byte)DLMS_DATA_TYPE.ENUM);
            stream.Append(((byte)SortingMethod).Serialize());
            stream.Append(SortObject.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(EntriesInUse.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(ProfileEntries.SerializeWithType(), ByteOrder.LoHi);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads the fields in the same order Serialize writes them; the numbers are read into
        /// locals, as properties can't be passed by ref, then set.
        /// The returned value is the number of bytes consumed.
        /// </summary>
        public long Deserialize(byte[] buffer, long offset)
        {
            uint capturePeriod = 0, entriesInUse = 0, profileEntries = 0;
            var s = new MemoryStream(buffer);
            s.Seek(offset, SeekOrigin.Current);
            // The Structure tag comes first, then the count of 8; either mismatch throws
            // FormatException before any field changes.
            if (s.ReadByte() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (s.ReadByte() != NumOfFields)
            {
                throw new FormatException("Число элементов структуры не равно " + NumOfFields);
            }
            s.Seek(_logicalName.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Seek(Buffer.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Seek(CaptureObjects.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Deserialize(ref capturePeriod);
            CapturePeriond = capturePeriod;
            if (s.ReadByteEx() != (byte)DLMS_DATA_TYPE.ENUM)
                throw new FormatException();
            // Any byte after the ENUM tag is cast to ProfileSortMethod unchecked, so undefined
            // values are kept as they are.
            SortingMethod = (ProfileSortMethod)s.ReadByteEx();
            s.Seek(SortObject.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Deserialize(ref entriesInUse);
            EntriesInUse = entriesInUse;
            s.Deserialize(ref profileEntries);
            ProfileEntries = profileEntries;
            return s.Position - offset;
        }
    }
}
