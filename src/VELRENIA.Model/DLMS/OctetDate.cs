/*
 * Holds a date whose year, month, day of month and weekday can each be a wildcard or a relative
 * day, using reserved byte values. It converts that date to a DateTime, to a day number within the
 * leap year 2000, and to a DLMS byte form. The property setters clamp input into the ranges the
 * constants allow, while Deserialize writes the raw bytes straight into the fields. Week reads and
 * rewrites the day-of-month codes, and DayOfYear combines month, day and weekday to find a
 * concrete day.
 */
using System;
using System.IO;
using GuruxDLMS2;

namespace VELRENIA.Model.DLMS
{
	public class OctetDate : ISerializable
	{
		#region Крайние значения
        /// <summary>
        /// Year value meaning any year; the Year setter maps 0 to it, and AsDateTime uses 2000 in
        /// its place.
        /// </summary>
        public const UInt16 WithoutYear = 0xFFFF;

        /// <summary>
        /// Day-of-month codes for the last and second-to-last day of a month; the DayOfMonth setter
        /// keeps them instead of clamping them to 31.
        /// </summary>
        public const byte	LastDayInMonth = 254;
        public const byte	PreLastDayInMonth = 253;
        /// <summary>
        /// Wildcard shared by _dayOfMonth and _dayOfWeek: Week reads it as EveryWeek, and DayOfYear
        /// takes it as no weekday given.
        /// </summary>
        public const byte	WithoutDay = 0xFF;

        public const byte WithoutMonth = 0xFF;

        #endregion

        #region Поля

        /// <summary>
        /// Defaults give any year, 1 January and no weekday; the DateTime constructor relies on
        /// _dayOfWeek starting as WithoutDay, since AsDateTime never sets it.
        /// </summary>
        private UInt16 _year = WithoutYear;
        private byte _month = 1;
        private byte _dayOfMonth = 1;
        private byte _dayOfWeek = WithoutDay;

		#endregion			   

		#region Структуры

        /// <summary>
        /// Element count written ahead of the fields by Serialize and required as the second byte
        /// by Deserialize.
        /// </summary>
        private const byte NumStructFields = 5;

		#endregion

		#region Constructors and Destructors

		public OctetDate()
		{
            _year = WithoutYear;
            _month = 1;
            _dayOfMonth = 1;
            _dayOfWeek = WithoutDay;
		}

		public OctetDate(DateTime dateTime)
		{
			AsDateTime = dateTime;
		}

		#endregion

		#region Convertion operators

		public DateTime AsDateTime
		{
			get
			{
				// Only a real month and a plain day number build a date; a wildcard month or a
				// relative or wildcard day gives DateTime(0), which is 1 January 0001. Raw
				// deserialized values past a month's length, such as day 31 with month 2, make the
				// DateTime constructor throw.
				if ((_month < WithoutMonth) && (_dayOfMonth < PreLastDayInMonth))
				{
					return _year >= WithoutYear ? new DateTime(2000, Month, DayOfMonth) : new DateTime(Year, Month, DayOfMonth);
				}

				return new DateTime(0);
			}

			// Sets year, month and day through the clamping setters and leaves the weekday
			// untouched.
			set
			{
				Year = (UInt16)value.Year;
				Month = (byte)value.Month;
				DayOfMonth = (byte)value.Day;
			}
		}

	    public UInt16 Year
	    {
	        get { return _year; }
	        set
	        {
	            _year = value;

                // Zero is stored as no year rather than as year 0.
                if (_year == 0)
                {
                    _year = WithoutYear;
                }
            }
	    }

	    public byte Month
	    {
	        get { return _month; }
	        set
	        {
	            // 0 becomes January and 13..255 become WithoutMonth, so 0xFF is the only
	            // out-of-range value stored.
	            if (value < 1)
	            {
                    _month = 1;
                    return;
	            }
                
                if(value > 12)
                {
                    _month = WithoutMonth;
                    return;
                }

                _month = value;
	        }
	    }

	    public WeekNumber Week
	    {
	        get
	        {
	            // Classifies by the day-of-month code alone: 1 is First, 253, 254 and 255 are
	            // PreLast, Last and EveryWeek, and 2..31 are WithoutWeeks.
	            switch (_dayOfMonth)
	            {
	                case 1: return WeekNumber.First;
	                case  PreLastDayInMonth: return WeekNumber.PreLast;
	                case  LastDayInMonth: return WeekNumber.Last;
	                case  WithoutDay: return WeekNumber.EveryWeek;
	                default: return WeekNumber.WithoutWeeks;
	            }
	        }

	        set
	        {
                if (Week == value) { return;}

                // Both fields are reset before the switch, so the result depends only on value:
                // First gives day 1 with weekday 1, PreLast and Last give 253 or 254 with weekday
                // 1, and any other value gives day 1 with weekday WithoutDay.
                _dayOfWeek = 1;
                _dayOfMonth = 1;

	            switch (value)
	            {
	                case WeekNumber.First:
                        _dayOfMonth = 1;
	                    return;
                    
                    case WeekNumber.PreLast:
                        _dayOfMonth = PreLastDayInMonth;
                        if (_dayOfWeek > 7) {_dayOfWeek = 1;}
	                    break;

                    case WeekNumber.Last:
                        _dayOfMonth = LastDayInMonth;
                        if (_dayOfWeek > 7) { _dayOfWeek = 1; }
                        break;

                    default:
                        _dayOfWeek = WithoutDay;
                        if (_dayOfMonth > 31) {_dayOfMonth = 1;}
                        break;
	            }
	        }
	    }

        public byte DayOfWeek
        {
            get { return _dayOfWeek; }
            set
            {
                // 0 becomes 1, which DayOfYear takes as Monday, and 8..254 become 7; 255 stays as
                // the wildcard.
                _dayOfWeek = value;
                if (_dayOfWeek < 1) { _dayOfWeek = 1; }
                if (_dayOfWeek > 7 && _dayOfWeek != WithoutDay)
                {
                    _dayOfWeek = 7;
                }
            }
        }

	    public byte DayOfMonth
	    {
            get { return _dayOfMonth; }
            set
            {
                // 0 becomes 1 and 32..252 become 31; the three relative and wildcard codes pass
                // through unchanged.
                _dayOfMonth = value;
                if (_dayOfMonth < 1) { _dayOfMonth = 1;}
                if ((_dayOfMonth > 31) 
                 && (_dayOfMonth != LastDayInMonth) 
                 && (_dayOfMonth != PreLastDayInMonth) 
                 && (_dayOfMonth != WithoutDay))
                {
                    _dayOfMonth = 31;
                }
            }
        }

	    public Int32 DayOfYear
	    {
	        get
	        {
                // A wildcard or January month with no weekday is counted in January: 253 gives 30,
                // 254 gives 31, and any other code, 255 included, is returned as it stands.
                if (((_month == WithoutMonth) || (_month == 1)) && (_dayOfWeek == WithoutDay))
                {
                    switch (_dayOfMonth)
                    {
                        case PreLastDayInMonth:
                            return DateTime.DaysInMonth(2000, 1) - 1;
                        case LastDayInMonth:
                            return DateTime.DaysInMonth(2000, 1);

                        default:
                            return _dayOfMonth;
                    }
                }

	            // Days are counted in 2000, a leap year, so February has 29 days; a wildcard month
	            // falls back to January.
	            var month = _month == WithoutMonth ? 1 : _month;
                DateTime date = new DateTime(2000, month, 1);
	            
                if (_dayOfWeek == WithoutDay)
                {
                    // Relative codes resolve to the month's last or second-to-last day. For
                    // example, March with LastDayInMonth gives 61 + 31 - 1 = 91.
                    var day = _dayOfMonth == LastDayInMonth ? DateTime.DaysInMonth(2000, month)
                        : _dayOfMonth == PreLastDayInMonth ? DateTime.DaysInMonth(2000, month) - 1 : DayOfMonth;
                    return date.DayOfYear + day - 1;
                }

                // Goes into the second week, steps back to its Monday (index 0), then forward by
                // DayOfWeek - 1 days.
                date = date.AddDays(7);

                date -= new TimeSpan(DayOfWeekIndex(date.DayOfWeek), 0, 0, 0);  
                date += new TimeSpan(DayOfWeek - 1, 0, 0, 0);

                // Steps by weeks past the month's end, then back one week to the last match in the
                // month. For example, March with DayOfWeek 3 gives 8 March, then 29 March (day
                // 89), or 22 March (day 82) for second-to-last.
                while (date.Month == month)
                {
                    date = date.AddDays(7);
                }

                date = date.AddDays(-7);
                // Last returns that final match; every other Week value steps back one more week.
                if (Week == WeekNumber.Last)
                {
                    return date.DayOfYear;
                }

                date = date.AddDays(-7);
                return date.DayOfYear;
	        }
	    }

        /// <summary>
        /// Maps weekdays to a Monday-based 0..6, unlike System.DayOfWeek, where Sunday is 0; any
        /// other value gives 0.
        /// </summary>
        private Int32 DayOfWeekIndex(System.DayOfWeek day)
        {
            switch (day)
            {
                case System.DayOfWeek.Monday:
                    return 0;

                case System.DayOfWeek.Tuesday:
                    return 1;

                case System.DayOfWeek.Wednesday:
                    return 2;

                case System.DayOfWeek.Thursday:
                    return 3;

                case System.DayOfWeek.Friday:
                    return 4;

                case System.DayOfWeek.Saturday:
                    return 5;

                case System.DayOfWeek.Sunday:
                    return 6;

                default:
                    return 0;

            }
        }
		/// <summary>
		/// Goes through AsDateTime, so wildcard or relative days convert to DateTime(0); a null
		/// OctetDate throws NullReferenceException.
		/// </summary>
		public static implicit operator DateTime(OctetDate rhv)
		{
			return rhv.AsDateTime;
		}

		public static implicit operator OctetDate(DateTime rhv)
		{
            return new OctetDate(rhv);
		}

		#endregion

		#region Методы

		#region ISerializable

		public GuruxDLMS2.DLMS_DATA_TYPE DataType
		{
			get { return GuruxDLMS2.DLMS_DATA_TYPE.OCTET_STRING; }
		}

		public Byte[] Serialize()
		{
			// Writes the element count, then year, month, day of month and weekday, in the order
			// Deserialize reads them.
			var stream = new MemoryStream();

			stream.Append(NumStructFields, ByteOrder.LoHi);

			stream.Append(_year.Serialize(), ByteOrder.LoHi);
			stream.Append(_month.Serialize(), ByteOrder.LoHi);
			stream.Append(_dayOfMonth.Serialize(), ByteOrder.LoHi);
            stream.Append(_dayOfWeek.Serialize(), ByteOrder.LoHi);

			return stream.ToArray();
		}

		public Int64 Deserialize(Byte[] buffer, Int64 offset)
		{
			var stream = new MemoryStream(buffer);
			// A new stream starts at position 0, so seeking from Current puts it at offset.
			stream.Seek(offset, SeekOrigin.Current);

			// Expects a type byte equal to the OCTET_STRING code and then an element count of 5;
			// either mismatch throws FormatException.
			if (stream.ReadByte() != (int)DataType)
			{
				throw new FormatException("Тип данных не равен структуре");
			}
			if (stream.ReadByte() != NumStructFields)
			{
				throw new FormatException("Количество элементов структуры не равно " + NumStructFields);
			}

            if (buffer.Length - offset < NumStructFields)
            {
                throw new FormatException("Неверный реальный размер структуры");
            }

			// Fields are read raw, without the setters' clamping, and only the year uses HiLo
			// order; the method returns the number of bytes consumed from offset.
			stream.Read(ref _year, ByteOrder.HiLo);
			stream.Read(ref _month, ByteOrder.LoHi);
			stream.Read(ref _dayOfMonth, ByteOrder.LoHi);
			stream.Read(ref _dayOfWeek, ByteOrder.LoHi);

			return stream.Position - offset;
		}

		#endregion

		#region Object

		protected bool Equals(OctetDate other)
		{
			return _year == other._year 
                && _month == other._month 
                && _dayOfMonth == other._dayOfMonth 
                && _dayOfWeek == other._dayOfWeek;
		}

		public override int GetHashCode()
		{
            // Mixes the same four fields that Equals compares, using the multiplier 397, so equal
            // dates hash alike.
            return ((((_year.GetHashCode()*397) ^ _month.GetHashCode()) * 397) ^ _dayOfMonth.GetHashCode())*397 ^ _dayOfWeek.GetHashCode();
		}

        public override bool Equals(object obj)
        {
            return obj is OctetDate && Equals((OctetDate)obj);
        }

		public static bool operator ==(OctetDate date1, OctetDate date2)
		{
            // Calls the static object.Equals, which compares references to null without
            // re-entering this operator; two nulls are equal, and one null against an instance is
            // not.
            return Equals(date1, null) ? Equals(date2, null) : !Equals(date2, null) && date1.Equals(date2);
		}

		public static bool operator !=(OctetDate date1, OctetDate date2)
		{
			return !(date1 == date2);
		}

		#endregion

		#region Дополнение

		public static OctetDate FromDayOfYear(Int32 dayOfYear)
	    {
	        // Counts from 1 January 2000, so 60 gives 29 February and 61 gives 1 March; the result
	        // keeps any year and no weekday. Numbers past 366 or below 1 run into 2001 or 1999,
	        // and only the month and day are kept.
	        var date = new DateTime(2000, 1, 1).AddDays(dayOfYear - 1);
            return new OctetDate {Month = (byte) date.Month, DayOfMonth = (byte) date.Day};
	    }

		#endregion

		#endregion

        /// <summary>
        /// Every field holds its wildcard, so AsDateTime gives DateTime(0) and Week reads
        /// EveryWeek.
        /// </summary>
        public static readonly OctetDate EveryDay = new OctetDate { Year = WithoutYear, Month = WithoutMonth, DayOfMonth = WithoutDay, DayOfWeek = WithoutDay };
    }
}
