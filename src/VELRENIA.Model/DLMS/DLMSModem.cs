/*
 * Holds the configuration records of a GSM client, a GSM server and a PLC link, plus an
 * octet-string container, and each of them encodes itself to and decodes itself from DLMS bytes.
 * Alongside them, a read-only decoder turns a four-byte GSM signal report into text and figures.
 * Each structure's Serialize writes the element count and then every field through
 * SerializeWithType. Deserialize expects a Structure tag before that count, checks the count, and
 * reads the fields back in the same order. Deserialize works on a MemoryStream over the caller's
 * whole buffer, hands nested values the current position and advances by the byte count they
 * return. It then returns its own consumed count, so callers can chain structures.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Common.Strings.Properties;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    /// <summary>
    /// Five-field structure in the fixed order IP address, TCP port, connect mode, phone number,
    /// connection delay. The two strings live in VisibleString instances created once per object,
    /// and the properties read and write through those instances rather than replacing them.
    /// </summary>
    public class GSMClient : ISerializable
    {
        public string IPAddress { get { return _ipAddress.AsString; } set { _ipAddress.AsString = value; } }
        public ushort TCPPort { get { return _tcpPort; } set { _tcpPort = value; } }
        public byte ConnectMode { get { return _connectMode; } set { _connectMode = value; } }
        public string PhoneNumber { get { return _phoneNumber.AsString; } set { _phoneNumber.AsString = value; } }
        public uint ConnectionDelay { get { return _connectionDelay; } set { _connectionDelay = value; } }

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.Structure; }
        }

        /// <summary>
        /// Output starts with the element count 5; the Structure tag that Deserialize checks first
        /// is not written here. The fields follow in exactly the order Deserialize reads them, so
        /// the two methods must change together.
        /// </summary>
        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            stream.Append((byte)5, ByteOrder.LoHi);
            stream.Append(_ipAddress.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_tcpPort.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_connectMode.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_phoneNumber.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_connectionDelay.SerializeWithType(), ByteOrder.LoHi);
            return stream.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var s = new MemoryStream(buffer);
            // Seeking from Current on a freshly made stream, whose position is 0, lands on offset
            // itself.
            s.Seek(offset, SeekOrigin.Current);
            // A wrong tag or count throws FormatException before any field is touched; a failure
            // later, inside a field, leaves the earlier fields already overwritten.
            if (s.ReadByteEx() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (s.ReadByteEx() != 5)
                throw new FormatException("Количество элементов структуры не равно 5");
            // The nested string parses from this stream's position in the same buffer and returns
            // how many bytes it used; seeking by that amount from Current keeps this stream in
            // step with it.
            s.Seek(_ipAddress.Deserialize(buffer, s.Position), SeekOrigin.Current);
            // Passing by ref needs a variable, which is why these values are private fields rather
            // than auto-properties; the ref overload updates the field in place.
            s.Deserialize(ref _tcpPort);
            s.Deserialize(ref _connectMode);
            s.Seek(_phoneNumber.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Deserialize(ref _connectionDelay);

            return s.Position - offset;
        }

        private VisibleString _ipAddress = new VisibleString(fixedSize:15);
        private ushort _tcpPort;
        private byte _connectMode;
        private VisibleString _phoneNumber = new VisibleString(fixedSize: 15);
        private uint _connectionDelay;
    }

    /// <summary>
    /// Uses the same encoding scheme as GSMClient, also with five fields, but carries the TCP port,
    /// the connect mode and three phone numbers instead of an IP address and a delay.
    /// </summary>
    public class GSMServer : ISerializable
    {
        public ushort TCPPort { get { return _tcpPort; } set { _tcpPort = value; } }
        public byte ConnectMode { get { return _connectMode; } set { _connectMode = value; } }
        public string PhoneNumber { get { return _phoneNumber.AsString; } set { _phoneNumber.AsString = value; } }
        public string PhoneNumber2 { get { return _phoneNumber2.AsString; } set { _phoneNumber2.AsString = value; } }
        public string PhoneNumber3 { get { return _phoneNumber3.AsString; } set { _phoneNumber3.AsString = value; } }

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.Structure; }
        }

        /// <summary>
        /// As in GSMClient, the count 5 comes first with no Structure tag, then port, mode and the
        /// three phone numbers in the order Deserialize expects.
        /// </summary>
        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            stream.Append((byte)5, ByteOrder.LoHi);
            stream.Append(_tcpPort.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_connectMode.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_phoneNumber.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_phoneNumber2.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_phoneNumber3.SerializeWithType(), ByteOrder.LoHi);
            return stream.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var s = new MemoryStream(buffer);
            s.Seek(offset, SeekOrigin.Current);
            if (s.ReadByteEx() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (s.ReadByteEx() != 5)
                throw new FormatException("Количество элементов структуры не равно 5");
            s.Deserialize(ref _tcpPort);
            s.Deserialize(ref _connectMode);
            // Each phone number starts where the previous one ended, so the three must be read in
            // this order.
            s.Seek(_phoneNumber.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Seek(_phoneNumber2.Deserialize(buffer, s.Position), SeekOrigin.Current);
            s.Seek(_phoneNumber3.Deserialize(buffer, s.Position), SeekOrigin.Current);

            return s.Position - offset;
        }

        private ushort _tcpPort;
        private byte _connectMode;
        private VisibleString _phoneNumber = new VisibleString(fixedSize: 15);
        private VisibleString _phoneNumber2 = new VisibleString(fixedSize: 15);
        private VisibleString _phoneNumber3 = new VisibleString(fixedSize: 15);
    }

    /// <summary>
    /// Immutable decoded signal report. The public RSSI may be replaced by Unknown, while the dBm
    /// figure, the percentage and the description are all computed from the raw byte kept in
    /// _rssiIndex.
    /// </summary>
    public struct GsmSignalStatus
    {
        public readonly RSSI RSSI;
        public readonly GsmSignalQuality Quality;
        public readonly SimCardStatus SimCardStatus;
        public readonly byte SimCardIndex;
        /// <summary>
        /// Raw RSSI byte, 0..255, kept even when the RSSI field was set to Unknown.
        /// </summary>
        private int _rssiIndex;

        private GsmSignalStatus(RSSI rssi, GsmSignalQuality quality, SimCardStatus simCardStatus, byte simCardIndex)
        {
            _rssiIndex = (byte)rssi;
            // Codes above Maximum collapse to Unknown, except Unknown itself, which is kept as is;
            // RssiUnavailable then reports true while RssiPercentage still uses the raw byte.
            RSSI = rssi > RSSI.Maximum && rssi != RSSI.Unknown ? RSSI.Unknown : rssi;
            Quality = quality;
            SimCardStatus = simCardStatus;
            SimCardIndex = simCardIndex;
        }

        /// <summary>
        /// Needs at least four bytes, read as RSSI, quality, SIM status and SIM index. A shorter
        /// array throws IndexOutOfRangeException, and extra bytes are ignored. Quality and SIM
        /// status are cast without a range check.
        /// </summary>
        public static GsmSignalStatus FromBytes(byte[] bytes)
        {
            return new GsmSignalStatus((RSSI)bytes[0],
                (GsmSignalQuality)bytes[1],
                (SimCardStatus)bytes[2],
                bytes[3]);
        }

        public string RssiDescription { get { return GetRssiDescription(); } }
        public double RssiPercentage { get {return GetRssiInPercents(_rssiIndex); } }
        public bool RssiUnavailable { get {return RSSI == RSSI.Unknown; } }
        public string QualityDescription { get { return GetQualityDescription(); } }
        public double QualityPercentage { get { return GetQualityPercetage(Quality); }}

        /// <summary>
        /// Walks the dBm value up through eight thresholds and formats the first one it does not
        /// exceed. Example: raw byte 0 gives -113 dBm (level 1), 1 gives -111 (level 2), 4 gives
        /// -105 (level 3), 31 gives -51 (level 8). Every raw byte above 31 gives more than -51 dBm,
        /// so only 99 reaches the not-found text and the rest fall through to the literal.
        /// </summary>
        private string GetRssiDescription()
        {
            var rssi = GetRssiInDbm(_rssiIndex);
            if (rssi <= -113) return String.Format(Resources.GsmRssiLevel1, rssi);
            if (rssi <= -111) return String.Format(Resources.GsmRssiLevel2, rssi);
            if (rssi <= -105) return String.Format(Resources.GsmRssiLevel3, rssi);
            if (rssi <= -95) return String.Format(Resources.GsmRssiLevel4, rssi);
            if (rssi <= -85) return String.Format(Resources.GsmRssiLevel5, rssi);
            if (rssi <= -75) return String.Format(Resources.GsmRssiLevel6, rssi);
            if (rssi <= -53) return String.Format(Resources.GsmRssiLevel7, rssi);
            if (rssi <= -51) return String.Format(Resources.GsmRssiLevel8, rssi);
            if (_rssiIndex == 99) return Resources.GsmSignalNotFound;
            return "error";
        }

        /// <summary>
        /// Linear mapping at 2 dB per step: 0 gives -113, 10 gives -93, 31 gives -51, 99 gives 85.
        /// </summary>
        private static int GetRssiInDbm(int rssi)
        {
            return rssi*2 - 113;
        }

        /// <summary>
        /// Scales the raw byte against 31: 31 gives 100, 15 gives about 48.4. A byte above 31 gives
        /// more than 100.
        /// </summary>
        private static double GetRssiInPercents(int rssi)
        {
            return rssi/31.0*100.0;
        }

        /// <summary>
        /// Builds the text from the band computed by GsmSignalQualityToErrorPercetage. Minimum
        /// shows only the upper bound, Maximum only the lower bound, Level1 to Level6 both bounds,
        /// and Unknown a fixed text. Any other cast value throws NotImplementedException.
        /// </summary>
        private string GetQualityDescription()
        {
            double from, to;
            GsmSignalQualityToErrorPercetage(Quality, out from, out to);
            switch (Quality)
            {
                case GsmSignalQuality.Minimum:
                    return String.Format(Resources.GsmQualityLevelMin, to);
                case GsmSignalQuality.Level1:
                case GsmSignalQuality.Level2:
                case GsmSignalQuality.Level3:
                case GsmSignalQuality.Level4:
                case GsmSignalQuality.Level5:
                case GsmSignalQuality.Level6:
                    return String.Format(Resources.GsmQualityLevel, from, to);
                case GsmSignalQuality.Maximum:
                    return String.Format(Resources.GsmQualityLevelMax, from);
                case GsmSignalQuality.Unknown:
                    return Resources.GsmSignalNotFound;
                default:
                    throw new NotImplementedException(String.Format("Not Implmented description for {0}", "GsmSignalQuality"));
            }
        }

        /// <summary>
        /// Treats the quality byte as an exponent: the upper bound is 0.2 times 2 to that power,
        /// and the lower bound is half of it. Example: a byte of 3 gives to = 1.6 and from = 0.8,
        /// and each step up doubles both.
        /// </summary>
        private void GsmSignalQualityToErrorPercetage(GsmSignalQuality gsmSignalQuality, out double from,out double to)
        {
            var exponent = (byte)gsmSignalQuality;
            to = 0.2*Math.Pow(2, exponent);
            from = to/2;
        }

        /// <summary>
        /// Inverts the quality byte linearly against Maximum's value. A byte of 0 gives 100, a byte
        /// equal to Maximum gives 0, and half of Maximum gives 50. Unknown is answered with 0
        /// before the formula runs.
        /// </summary>
        private static double GetQualityPercetage(GsmSignalQuality quality)
        {
            if (quality == GsmSignalQuality.Unknown) return 0.0;
            const double min = 0.0;
            const double max = (double)GsmSignalQuality.Maximum;
            var val = (double)quality;
            return (1 - (val - min) / (max - min))*100.0;
        }
    }

    /// <summary>
    /// Variable-length byte string in DLMS form: a DLMSLength-encoded length followed by the raw
    /// bytes, with a text view through Encoding.Default.
    /// </summary>
    public class OctetString : ISerializable
    {
        public byte[] Bytes { get; set; }

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.OctetString; }
        }

        /// <summary>
        /// Writes only the length and the bytes, without the OctetString tag that Deserialize
        /// checks. Null and empty both encode as a single zero byte. The shared _length instance is
        /// overwritten on each call.
        /// </summary>
        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            if (Bytes == null || Bytes.Length == 0)
                stream.Append((byte)0, ByteOrder.LoHi);
            else
            {
                _length.Value = Bytes.Length;
                stream.Append(_length.Serialize(), ByteOrder.LoHi);
                stream.Append(Bytes, ByteOrder.LoHi);
            }
            return stream.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            var s = new MemoryStream(buffer);
            s.Seek(offset, SeekOrigin.Current);
            // Resetting first means a zero length leaves an empty array instead of the previous
            // content; Bytes is also empty if the tag check below throws.
            Bytes = new byte[0];

            if (s.ReadByteEx() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            // DLMSLength decodes the length at the current position and returns its own encoded
            // size, which is skipped before the payload is read.
            s.Seek(_length.Deserialize(buffer, s.Position), SeekOrigin.Current);
            var len = _length.Value;
            if (len > 0)
            {
                var tBytes = new byte[len];
                s.Read(tBytes, 0, len);
                Bytes = tBytes;
            }

            return s.Position - offset;
        }

        public override string ToString()
        {
            // Text depends on Encoding.Default for the running platform; null Bytes gives an empty
            // string.
            return Bytes == null ? string.Empty : new string(Encoding.Default.GetChars(Bytes));
        }
        public string AsString
        {
            get { return ToString(); }
            // Encoding.GetBytes throws ArgumentNullException for a null string, so a null AsString
            // is rejected; assign Bytes to clear the value.
            set { Bytes = Encoding.Default.GetBytes(value); }
        }

        private readonly DLMSLength _length = new DLMSLength();
    }

    /// <summary>
    /// Five-field structure: mode, modem control, net size, idle restart timeout and an
    /// octet-string key. The key starts as eight zero bytes and has no setter, so callers change
    /// its Bytes in place.
    /// </summary>
    public class PLC : ISerializable
    {
        public PLC()
        {
            _key = new OctetString();
            _key.Bytes = new byte[8];
        }
        public byte Mode { get { return _mode; } set { _mode = value; } }
        public byte ModemControl { get { return _modemControl; } set { _modemControl = value; } }
        public ushort NetSize { get { return _netSize; } set { _netSize = value; } }
        public ushort IdleRestartTimeout { get { return _idleRestartTimeout; } set { _idleRestartTimeout = value; } }
        public OctetString Key { get { return _key; } }

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.Structure; }
        }

        /// <summary>
        /// As in the other structures, the count comes first without the Structure tag; the key
        /// goes last, after the four numbers.
        /// </summary>
        public byte[] Serialize()
        {
            var stream = new MemoryStream();
            stream.Append((byte)5, ByteOrder.LoHi);
            stream.Append(_mode.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_modemControl.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_netSize.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(_idleRestartTimeout.SerializeWithType(), ByteOrder.LoHi);
            stream.Append(Key.SerializeWithType(), ByteOrder.LoHi);

            return stream.ToArray();

        }

        public long Deserialize(byte[] buffer, long offset)
        {
            // An empty buffer returns 0 consumed bytes and leaves every field unchanged; a
            // non-empty buffer must hold the Structure tag at offset.
            if (!buffer.Any())
                return 0;
            var s = new MemoryStream(buffer);
            s.Seek(offset, SeekOrigin.Current);
            // ReadByte returns -1 at the end of the stream, which fails this comparison and throws
            // FormatException.
            if (s.ReadByte() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (s.ReadByte() != 5)
                throw new FormatException("Количество элементов структуры не равно 5");
            // Each number is preceded by its own type tag, checked against the DLMS type of the
            // field it fills, and then read with ByteOrder.HiLo.
            if(s.ReadByte() != (int)_mode.DLMSType())
                throw new FormatException();
            s.Read(ref _mode, ByteOrder.HiLo);
            if (s.ReadByte() != (int) _modemControl.DLMSType())
                throw new FormatException();
            s.Read(ref _modemControl, ByteOrder.HiLo);
            if (s.ReadByte() != (int) _netSize.DLMSType())
                throw new FormatException();
            s.Read(ref _netSize, ByteOrder.HiLo);
            if (s.ReadByte() != (int) _idleRestartTimeout.DLMSType())
                throw new FormatException();
            s.Read(ref _idleRestartTimeout, ByteOrder.HiLo);
            // The key decodes into the existing OctetString, replacing its Bytes, and reports its
            // length so the stream can skip past it.
            s.Seek(Key.Deserialize(buffer, s.Position), SeekOrigin.Current);
            return s.Position - offset;
        }

        private byte _mode;
        private byte _modemControl;
        private ushort _netSize;
        private ushort _idleRestartTimeout;
        private OctetString _key;
    }
}
