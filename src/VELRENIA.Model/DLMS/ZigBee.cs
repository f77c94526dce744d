/*
 * Holds a ZigBee radio configuration and converts it to and from a seven-field DLMS structure. The
 * fields are channel mask, network key, answer timeout, an encryption key created at 16 bytes,
 * work mode, a flag byte and a nested three-field test-mode structure. The public properties are
 * views over private raw fields. Serialize and Deserialize move those fields in one fixed order,
 * with the key and test-mode objects parsing their own parts and reporting their lengths.
 * Deserialize also forces two flag bits, so a read followed by a write can change the flags.
 */
using System;
using System.IO;
using System.Linq;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
    public class ZigBee : ISerializable
    {
        private const int EncryptionKeySize = 16;

        /// <summary>
        /// Members take the implicit values 0 to 4, which are the raw bytes stored in _mode.
        /// </summary>
        public enum Mode
        {
            Coordinator,
            Router,
            Device,
            AutoDetect,
            TestRF
        }
    
        /// <summary>
        /// Test-radio settings for mode, frequency and power, kept as raw fields and sent as a
        /// nested structure of three typed values.
        /// </summary>
        public class TestModeConfig : ISerializable
        {
            public enum Mode
            {
                GenerateNotMod,
                GenerateMod,
                Recieve
            }

            /// <summary>
            /// Members are the raw power bytes stored in _power. A byte with no named member still
            /// round-trips as an unnamed enum value, and the default 0 is na.
            /// </summary>
            public enum PowerdBm
            {
                na = 0,
                d0_6 = 255,
                d0_5 = 223,
                d0_3 = 191,
                d0_2 = 159,
                dminus_0_1 = 127,
                dminus_0_4 = 95,
                dminus_0_9 = 63,
                dminus_1_5 = 31,
                dminus_2_7 = 27,
                dminus_4 = 23,
                dminus_5_7 = 19,
                dminus_7_9 = 15,
                dminus_10_8 = 11,
                dminus_15_4 = 7,
                dminus_18_6 = 6,
                dminus_25_2 = 3
            }

            private byte _mode;
            private ushort _frequency;
            private byte _power;

            public TestModeConfig.Mode WorkMode
            {
                get { return (TestModeConfig.Mode) _mode; }
                set { _mode = (byte) value; }
            }
            /// <summary>
            /// Stored as an offset from 2048: setting 2405 stores 357, and the getter adds 2048
            /// back.
            /// </summary>
            public UInt16 Frequency
            {
                get { return (UInt16) (_frequency + 2048u); }
                set { _frequency = (ushort) (value - 2048u); }
            }
            public TestModeConfig.PowerdBm Power
            {
                get { return (TestModeConfig.PowerdBm) _power; }
                set { _power = (byte) value; }
            }

            public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

            public byte[] Serialize()
            {
                MemoryStream chResult = new MemoryStream();
                chResult.Append((byte)3);
                chResult.Append(_mode.SerializeWithType());
                chResult.Append(_frequency.SerializeWithType());
                chResult.Append(_power.SerializeWithType());
                return chResult.ToArray();
            }

            public long Deserialize(byte[] buffer, long offset)
            {
                // An empty buffer counts as absent data: nothing changes and 0 bytes are consumed.
                if(!buffer.Any())
                    return 0;
                MemoryStream stream = new MemoryStream(buffer);
                // The stream is new, so seeking from Current equals seeking to offset from the
                // start.
                stream.Seek(offset, SeekOrigin.Current);
                if (stream.ReadByte() != (int)DataType)
                    throw new FormatException("Тип данных не равен структуре");
                if (stream.ReadByte() != 3)
                    throw new FormatException("Количество элементов структуры не равно 3");
                stream.Deserialize(ref _mode);
                stream.Deserialize(ref _frequency);
                stream.Deserialize(ref _power);
                return stream.Position - offset;
            }
        }

        private uint _channelsMask;
        private ushort _netKey;
        private ushort _answerTimeout;
        private readonly OctetString _encryptionKey;
        private byte _mode;
        /// <summary>
        /// Bit 0x01 is Enabled, 0x02 is Encryption and 0x04 is Amplification, and the other bits
        /// are kept as read.
        /// </summary>
        private byte _flags;
        private readonly TestModeConfig _testMode;

        // установленные ZigBee каналы. Первый бит = 1ый канал,... 16ый бит=16ый бит.
        public UInt32 ChannelsMask
        {
            get { return _channelsMask; }
            set { _channelsMask = value; }
        }

        // сетевой идентификатор
        public UInt16 NetKey
        {
            get
            {
                return _netKey;
            }
            set
            {
                _netKey = value;
            }
        }

        // таймаут ожидания ответа
        public UInt16 AnswerTimeout
        {
            get
            {
                return _answerTimeout;
            }
            set
            {
                _answerTimeout = value;
            }
        }
        
        // ключ шифрования
        public OctetString EncryptionKey
        {
            get { return _encryptionKey; }
        }

        public Mode WorkMode
        {
            get
            {
                return (Mode)_mode;
            }
            set
            {
                _mode = (Byte)value;
            }
        }

        public Boolean Enabled
        {
            get
            {
                return (_flags & 0x01) != 0;
            }
            set
            {
                if (value)
                    _flags = (Byte)(_flags | 0x01);
                else
                    _flags = (Byte)(_flags & ~0x01); 
            }
        }

        public Boolean Encryption
        {
            get
            {
                return (_flags & 0x02) != 0;
            }
            set
            {
                if (value)
                    _flags = (Byte)(_flags | 0x02);
                else
                    _flags = (Byte)(_flags & ~0x02);
            }
        }

        public Boolean Amplification
        {
            get
            {
                return (_flags & 0x04) != 0;
            }
            set
            {
                if (value)
                    _flags = (Byte)(_flags | 0x04);
                else
                    _flags = (Byte)(_flags & ~0x04);
            }
        }

        // конфигурация тестирования. Только для тестового режима работы ZigBee
        public TestModeConfig TestMode
        {
            get { return _testMode; }
        }

        /// <summary>
        /// All flags start clear, so Enabled, Encryption and Amplification read false until they
        /// are set or deserialized.
        /// </summary>
        public ZigBee()
        {
            _encryptionKey = new OctetString { Bytes = new byte[EncryptionKeySize] };
            _testMode = new TestModeConfig();
            _flags = 0;
        }

        public DLMS_DATA_TYPE DataType { get { return DLMS_DATA_TYPE.STRUCTURE; } }

        public byte[] Serialize()
        {
            MemoryStream chResult = new MemoryStream();
            // Field count 7. The STRUCTURE tag itself is not written here, though Deserialize
            // expects it before the count.
            chResult.Append((byte)7);
            chResult.Append(_channelsMask.SerializeWithType());
            chResult.Append(_netKey.SerializeWithType());
            chResult.Append(_answerTimeout.SerializeWithType());
            chResult.Append(_encryptionKey.SerializeWithType());
            chResult.Append(_mode.SerializeWithType());
            chResult.Append(_flags.SerializeWithType());
            chResult.Append(_testMode.SerializeWithType());
            return chResult.ToArray();
        }

        public long Deserialize(byte[] buffer, long offset)
        {
            if (!buffer.Any())
                return 0;
            
            MemoryStream stream = new MemoryStream(buffer);
            stream.Seek(offset, SeekOrigin.Current);
            if (stream.ReadByte() != (int)DataType)
                throw new FormatException("Тип данных не равен структуре");
            if (stream.ReadByte() != 7)
                throw new FormatException("Количество элементов структуры не равно 7");
            // Fields are read in exactly the order Serialize writes them, so reordering either
            // method breaks the other.
            stream.Deserialize(ref _channelsMask);
            stream.Deserialize(ref _netKey);
            stream.Deserialize(ref _answerTimeout);
            // The key object parses its own typed value from the shared buffer and returns its
            // length, which moves this stream past it. It is refilled in place, so references
            // taken from EncryptionKey stay current.
            stream.Seek(_encryptionKey.Deserialize(buffer, stream.Position), SeekOrigin.Current);
            stream.Deserialize(ref _mode);
            // After this read, Encryption is always false and Amplification always true, whatever
            // was received, and Serialize then writes those forced values.
            stream.Deserialize(ref _flags);
            // сбрасываем бит шифрования.
            if ((_flags & 0x02) != 0)
                _flags = (Byte)(_flags & ~0x02);
            // устанавливаем флаг усилителя.
            if ((_flags & 0x04) == 0)
                _flags |= 0x04;
            // The nested test-mode structure comes last and reports its own length. Its
            // empty-buffer check cannot trigger here, because this buffer is non-empty.
            stream.Seek(_testMode.Deserialize(buffer, stream.Position), SeekOrigin.Current);
            // Bytes consumed from offset across all seven fields.
            return stream.Position - offset;
        }
    }
}
