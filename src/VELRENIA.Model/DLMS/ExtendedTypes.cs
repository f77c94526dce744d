/*
 * Provides DLMS time, date-time and GPRS SIM settings values as ISerializable types built on the
 * stream helpers. OctetTime holds hour, minute, second and hundredths. OctetDateTime combines an
 * OctetDate and an OctetTime with a deviation in minutes and a clock-status byte, and converts to
 * DateTime and DateTimeOffset. SIM groups three VisibleString fields and decodes them by chaining
 * each field's Deserialize, moving forward by the byte count each returns. Serialize writes a
 * count byte and the fields but no leading type byte, while Deserialize requires the type byte
 * first.
 */
using System;
using System.IO;
using System.Linq;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
	/// <summary>
	/// Обеспечивает работу с данными типа Time
	/// </summary>
	public class OctetTime : ISerializable
	{
		/// <summary>
		/// Serialize writes this count before the fields, and Deserialize requires it as the second
		/// byte.
		/// </summary>
		private const byte NumStructFields = 4;

		private byte _hour;
		private byte _minute;
		private byte _second;
		private byte _hunderths;

        /// <summary>
        /// Часы
        /// </summary>
        public byte Hour
        {
            get { return _hour; }
            set { _hour = value; }
        }

        /// <summary>
        /// Минуты
        /// </summary>
        public byte Minute
        {
            get { return _minute; }
            set { _minute = value; }
        }

        /// <summary>
        /// Секунды
        /// </summary>
        public byte Second
        {
            get { return _second; }
            set { _second = value; }
        }

        /// <summary>
        /// Сотые доли секунды
        /// </summary>
        public byte Hunderths
        {
            get { return _hunderths; }
            set { _hunderths = value; }
        }

        public OctetTime()
        {
        }

        /// <summary>
        /// Keeps only hundredths by integer division, so 987 ms becomes 98. A value that does not
        /// fit a byte, such as 3000 ms or a negative hour, makes Convert.ToByte throw.
        /// </summary>
        public OctetTime(int hour, int minute, int second, int millisecond)
        {
            Hour = Convert.ToByte(hour);
            Minute = Convert.ToByte(minute);
            Second = Convert.ToByte(second);
            Hunderths = Convert.ToByte(millisecond / 10);
        }
        public DateTime DateTime()
        {
            // Places the time on the date part of DateTime.MinValue. Fields outside DateTime's
            // ranges, such as hour 24 or hundredths 100, throw ArgumentOutOfRangeException.
            return new DateTime(1, 1, 1, Hour, Minute, Second, Hunderths * 10);
        }

        public static implicit operator DateTime(OctetTime rhv)
        {
            return rhv.DateTime();
        }

        public static implicit operator OctetTime(DateTime rhv)
        {
            // The date part of rhv is dropped.
            return new OctetTime(rhv.Hour, rhv.Minute, rhv.Second, rhv.Millisecond);
        }

        public TimeSpan Time()
        {
            return new TimeSpan(0, Hour, Minute, Second, Hunderths * 10);
        }

        public static implicit operator TimeSpan(OctetTime rhv)
        {
            return rhv.Time();
        }

        public static implicit operator OctetTime(TimeSpan rhv)
        {
            // Only the Hours component is kept, so whole days are lost: a span of 1 day 02:00
            // becomes 02:00.
            return new OctetTime(rhv.Hours, rhv.Minutes, rhv.Seconds, rhv.Milliseconds);
        }

		#region ISerializable Members

		public DLMS_DATA_TYPE DataType
		{
            get { return DLMS_DATA_TYPE.OCTET_STRING; }
		}

		public byte[] Serialize()
		{
            // Writes the count byte 4, then each field's own Serialize output in field order.
            var bytestream = new MemoryStream();

			bytestream.Append(NumStructFields);
			bytestream.Append(_hour.Serialize());
			bytestream.Append(_minute.Serialize());
			bytestream.Append(_second.Serialize());
			bytestream.Append(_hunderths.Serialize());

			return bytestream.ToArray();
		}

		public Int64 Deserialize(byte[] buffer, Int64 offset)
		{
            var stream = new MemoryStream(buffer);
            stream.Seek(offset, SeekOrigin.Current);

            if (stream.ReadByte() != (byte)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

			if (stream.ReadByte() != NumStructFields)
			{
				throw new FormatException("Количество элементов структуры не равно " + NumStructFields);
			}

            // Read(ref byte) throws OverflowException if the buffer ends early. Fields read before
            // that point keep their new values.
            stream.Read(ref _hour);
            stream.Read(ref _minute);
            stream.Read(ref _second);
            stream.Read(ref _hunderths);

            // Returns 6 on success: type byte, count and four fields.
            return stream.Position - offset;
		}

		#endregion
	}

    /// <summary>
    /// Обеспечивает работу с данными типа Date-Time
    /// </summary>
    public class OctetDateTime : ISerializable
    {
        /// <summary>
        /// Body size in bytes: a two-byte year, seven one-byte date and time fields, a two-byte
        /// deviation and the clock status, 12 in total.
        /// </summary>
        private const byte NumStructFields = 12;

        private short _deviation;
        private byte _clockStatus;

        public OctetDateTime()
        {
            // -0x8000 marks the deviation as unknown, and Offset treats that as zero.
            _deviation = -0x8000; // DLMS_DATETIME_DEVIATION_UNDEFINED
            Date = new OctetDate();
            Time = new OctetTime();
        }

        public OctetDate Date { get; private set; }

        public OctetTime Time { get; private set; }

        public short Deviation
        {
            get { return _deviation; }
            set { _deviation = value; }
        }

        public void ResetDeviation()
        {
            _deviation = -0x8000; // DLMS_DATETIME_DEVIATION_UNDEFINED
        }

        public void ResetClockStatus()
        {
            _clockStatus = 0;
        }

        public byte ClockStatus
        {
            get { return _clockStatus; }
            set { _clockStatus = value; }
        }

        public Boolean Summer
        {
            // Summer maps to bit 7 of the clock status; setting it leaves the other seven bits
            // unchanged.
            get { return (_clockStatus >> 7 & 0x01) == 1; }
            set
            {
                if (value) _clockStatus = (byte)(_clockStatus | 1 << 7);
                else _clockStatus = (byte)(_clockStatus & ~(1 << 7));
            }
        }

        public Boolean Winter
        {
            // Winter is the inverse view of the same bit, so Winter = true clears bit 7 and the
            // two properties always disagree.
            get { return (_clockStatus >> 7 & 0x01) == 0; }
            set
            {
                if (!value) _clockStatus = (byte)(_clockStatus | 1 << 7);
                else _clockStatus = (byte)(_clockStatus & ~(1 << 7));
            }
        }

        public TimeSpan Offset
        {
            get
            {
                if (Deviation == -0x8000) // DLMS_DATETIME_DEVIATION_UNDEFINED
                {
                    return new TimeSpan();
                }
                // Deviation is in minutes with the sign opposite to the UTC offset, so -180 gives
                // +03:00. A deviation of 90 becomes -90, which truncating division splits into -1
                // h and -30 min, giving -01:30.
                int deviation = Deviation * -1;
                return new TimeSpan(deviation / 60, deviation % 60, 0);
            }
        }

        #region ISerializable Members

        public DLMS_DATA_TYPE DataType
        {
            get { return DLMS_DATA_TYPE.OCTET_STRING; }
        }

        public byte[] Serialize()
        {
            var bytestream = new MemoryStream();

            // Each field goes through its own Serialize in wire order. Deserialize reads the year
            // and the deviation as HiLo.
            bytestream.Append(NumStructFields);
            bytestream.Append(Date.Year.Serialize());
            bytestream.Append(Date.Month.Serialize());
            bytestream.Append(Date.DayOfMonth.Serialize());
            bytestream.Append(Date.DayOfWeek.Serialize());
            bytestream.Append(Time.Hour.Serialize());
            bytestream.Append(Time.Minute.Serialize());
            bytestream.Append(Time.Second.Serialize());
            bytestream.Append(Time.Hunderths.Serialize());
            bytestream.Append(_deviation.Serialize());
            bytestream.Append(_clockStatus.Serialize());

            return bytestream.ToArray();
        }

        public Int64 Deserialize(byte[] buffer, Int64 offset)
        {
            var stream = new MemoryStream(buffer);
            stream.Seek(offset, SeekOrigin.Current);

            if (stream.ReadByte() != (byte)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

            if (stream.ReadByte() != NumStructFields)
            {
                throw new FormatException("Количество элементов структуры не равно " + NumStructFields);
            }

            // This check uses the original offset and runs after two bytes have already been read;
            // it only asks for 12 bytes from offset.
            if (buffer.Length - offset < NumStructFields)
            {
                throw new FormatException("Неверный реальный размер структуры");
            }

            UInt16 year = 0;
            // New Date and Time instances replace the old ones, so objects taken from these
            // properties earlier no longer reflect this value.
            Date = new OctetDate();
            Time = new OctetTime();

            stream.Read(ref year, ByteOrder.HiLo);
            Date.Year = year;
            // A zero month, day or day of week becomes 1, and so does the -1 that ReadByte returns
            // at end of stream. Other bytes, including 255, pass through unchanged.
            Date.Month = (byte)Math.Max(stream.ReadByte(), 1);
            Date.DayOfMonth = (byte)Math.Max(stream.ReadByte(), 1);
            Date.DayOfWeek = (byte)Math.Max(stream.ReadByte(), 1);
            // At end of stream the -1 from ReadByte casts to 255.
            Time.Hour = (byte)stream.ReadByte();
            Time.Minute = (byte)stream.ReadByte();
            Time.Second = (byte)stream.ReadByte();
            Time.Hunderths = (byte)stream.ReadByte();

            short deviation = 0;
            stream.Read(ref deviation, ByteOrder.HiLo);
            _deviation = deviation;
            _clockStatus = (byte)stream.ReadByte();

            // A full read returns 14: type byte, count and the 12-byte body.
            return stream.Position - offset;
        }

        #endregion

        public DateTime AsDateTime
        {
            get
            {
                // Throws ArgumentOutOfRangeException when the fields do not form a valid DateTime,
                // such as month 13, year 0 or hundredths above 99.
                return new DateTime(Date.Year, Date.Month, Date.DayOfMonth, Time.Hour, Time.Minute, Time.Second, Time.Hunderths * 10);
            }

            // DayOfWeek is stored as Monday 1 to Sunday 7. Deviation and
            // clock status are left unchanged.
            set
            {
                Date.Year = Convert.ToUInt16(value.Year);
                Date.Month = Convert.ToByte(value.Month);
                Date.DayOfMonth = Convert.ToByte(value.Day);
                Date.DayOfWeek = Convert.ToByte(value.DayOfWeek == System.DayOfWeek.Sunday ? 7 : (int)value.DayOfWeek);
                Time.Hour = Convert.ToByte(value.Hour);
                Time.Minute = Convert.ToByte(value.Minute);
                Time.Second = Convert.ToByte(value.Second);
                Time.Hunderths = Convert.ToByte(value.Millisecond / 10);
            }
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one, so Deviation stays 0 rather
        /// than -0x8000 and the clock status is 0.
        /// </summary>
        public OctetDateTime(DateTime dateTime)
        {
            Date = new OctetDate();
            Time = new OctetTime();
            AsDateTime = dateTime;
        }

        public static implicit operator DateTime(OctetDateTime rhv)
        {
            // A null rhv throws NullReferenceException here.
            return rhv.AsDateTime;
        }

        public static implicit operator OctetDateTime(DateTime rhv)
        {
            return new OctetDateTime(rhv);
        }

        public DateTimeOffset AsDateTimeOffset
        {
            // AsDateTime has Kind Unspecified, so DateTimeOffset accepts any whole-minute Offset
            // up to 14 hours either way; a larger deviation throws.
            get { return new DateTimeOffset(AsDateTime, Offset); }
        }
    }

	/// <summary>
	/// Характеристики используемой GPRS
	/// </summary>
	public class SIM : ISerializable
	{
		/// <summary>
		/// The properties below pass text straight through to these fields' AsString.
		/// </summary>
		private VisibleString _apn = new VisibleString(30); // Имя точки доступа
		private VisibleString _password = new VisibleString(15); // Пароль в формате VisibleString
		private VisibleString _userName = new VisibleString(15); // Имя пользователя в формате VisibleString

        public string APN
        {
            get { return _apn.AsString; }
            set { _apn.AsString = value; }
        }

        public string Password
        {
            get { return _password.AsString; }
            set { _password.AsString = value; }
        }

        public string UserName
        {
            get { return _userName.AsString; }
            set { _userName.AsString = value; }
        }


		#region ISerializable Members

		public DLMS_DATA_TYPE DataType
		{
            get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

		public byte[] Serialize()
		{
            var bytestream = new MemoryStream();

            // Writes the count 3, then each string with its own type tag. The order (access point
            // name, password, user name) must match Deserialize.
            bytestream.Append((byte)3);
            bytestream.Append(_apn.SerializeWithType());
            bytestream.Append(_password.SerializeWithType());
            bytestream.Append(_userName.SerializeWithType());

            return bytestream.ToArray();
		}

		public Int64 Deserialize(byte[] buffer, Int64 offset)
		{
            // Only a completely empty buffer returns 0 and leaves the fields unchanged; the bytes
            // left after offset are not checked here.
            if (!buffer.Any())
            {
                return 0;
            }
            
            var stream = new MemoryStream(buffer);
            stream.Seek(offset, SeekOrigin.Current);

            // ReadByteEx throws EndOfStreamException if the type byte or the count is missing.
            if (stream.ReadByteEx() != (byte)DataType)
            {
                throw new FormatException("Тип данных не равен структуре");
            }

            if (stream.ReadByteEx() != 3)
			{
				throw new FormatException("Количество элементов структуры не равно 3");
			}

            // Each field decodes from the current position and returns the bytes it used. Seeking
            // from Current by that count moves past it, so the next field starts where the
            // previous one ended.
            stream.Seek(_apn.Deserialize(buffer, stream.Position), SeekOrigin.Current);
            stream.Seek(_password.Deserialize(buffer, stream.Position), SeekOrigin.Current);
            stream.Seek(_userName.Deserialize(buffer, stream.Position), SeekOrigin.Current);

            // Total consumed, including the type byte and the count.
            return stream.Position - offset;
		}

		#endregion
	}
}
