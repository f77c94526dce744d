/*
 * One schedule table entry, encoded as a ten-element DLMS structure in a fixed field order.
 * Wire-level holders (LogicalName, OctetTime, OctetDate, BitString) are exposed as strings,
 * DateTime and integer properties through conversions. Date helpers mark yearly periodic ranges
 * with year ushort.MaxValue or set both ends to OctetDate.EveryDay, and equality compares all ten
 * public values.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GuruxDLMS2;
using VELRENIA.Model.DLMS;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
	public class ScheduleTableEntry : ISerializable, IEquatable<ScheduleTableEntry>
	{
		public ScheduleTableEntry()
		{
			Reset();
		}

		public DLMS_DATA_TYPE DataType
		{
			get { return DLMS_DATA_TYPE.STRUCTURE; }
		}

        /// <summary>
        /// Numbering starts at 1 for a new entry.
        /// </summary>
        private ushort _index = 1;
		[DisplayName(@"№")]
		public ushort Number
		{
			get { return _index; }
			set { _index = value; }
		}

		private bool _enable;
		[DisplayName(@"Включен")]
		public bool Enable
		{
			get { return _enable; }
			set { _enable = value; }
		}

		private LogicalName _scriptLogicalName = new LogicalName();
		[DisplayName(@"Скриптовая таблица")]
		public string ScriptLogicalName
		{
			get { return _scriptLogicalName; }
			private set { _scriptLogicalName = new LogicalName(value); }
		}

		private ushort _scriptSelector;
		[DisplayName(@"Скрипт")]
		public ScriptSelectorTypes ScriptSelector
		{
			// Any stored ushort round-trips through the enum cast, even one that is not a named
			// ScriptSelectorTypes value.
			get { return (ScriptSelectorTypes)_scriptSelector; }
			set { _scriptSelector = (ushort)value; }
		}

		private OctetTime _switchTime = new OctetTime();
		[DisplayName(@"Время")]
		[ViewPreset("HH:mm:ss")]
		public DateTime SwitchTime
		{
			get { return _switchTime; }
			set { _switchTime = value; }
		}

		private ushort _validityWindow;
		[DisplayName(@"Окно, мин")]
		public ushort ValidityWindow
		{
			get { return _validityWindow; }
			set { _validityWindow = value; }
		}

		private BitString _execWeekDays = new BitString();
		[DisplayName(@"Дни недели")]
		[ViewPreset("X2")]
		public byte ExecWeekDays
		{
			get { return _execWeekDays.AsByte; }
			set { _execWeekDays.AsByte = value; }
		}

		private BitString _execSpecDays = new BitString();
		[DisplayName(@"Праздники")]
		[ViewPreset("X4")]
		public short ExecSpecDays
		{
			get { return _execSpecDays.AsShort; }
			set { _execSpecDays.AsShort = value; }
		}

		private OctetDate _beginDate = new OctetDate();
		[DisplayName(@"Начало")]
		[ViewPreset("d")]
		public DateTime BeginDate
		{
			get { return _beginDate; }
			set { _beginDate = value; }
		}

		private OctetDate _endDate = new OctetDate();
		[DisplayName(@"Конец")]
		[ViewPreset("d")]
		public DateTime EndDate
		{
			get { return _endDate; }
			set { _endDate = value; }
		}

		private void Reset()
		{
			// Defaults: switch at midnight, valid from today until tomorrow, no special days, and
			// all eight week-day bits set.
			_switchTime = (OctetTime)TimeSpan.Zero;
			BeginDate = DateTime.Now.Date;
			EndDate = DateTime.Now.Date.AddDays(1);
			ScriptLogicalName = "0.0.10.128.100.255";
			ExecSpecDays = 0;
			ExecWeekDays = Byte.MaxValue;
		}

		public void SetYearlyPeriodicInterval(DateTime timeBegin, DateTime timeEnd)
		{
			// Keeps the day and month of each date but replaces the year with ushort.MaxValue,
			// which IsYearlyPeriodic checks on both ends.
			_beginDate = new OctetDate(timeBegin) { Year = ushort.MaxValue };
			_endDate = new OctetDate(timeEnd) { Year = ushort.MaxValue };
		}

		public bool IsEveryDay
		{
			get
			{
				return OctetDate.EveryDay == _beginDate && OctetDate.EveryDay == _endDate;
			}
			// Setting false resets both dates to empty OctetDate values, not to the dates chosen
			// by Reset.
			set
			{
				if (value)
				{
					_beginDate = OctetDate.EveryDay;
					_endDate = OctetDate.EveryDay;
				}
				else
				{
					_beginDate = new OctetDate();
					_endDate = new OctetDate();
				}
			}
		}

		public bool IsYearlyPeriodic()
		{
			return _beginDate.Year == ushort.MaxValue && _endDate.Year == ushort.MaxValue;
		}

		public int GetDayBegin()
		{
			return _beginDate.DayOfMonth;
		}

		public int GetDayEnd()
		{
			return _endDate.DayOfMonth;
		}

		public int GetMonth()
		{
			// Returns -1 when the range spans months, e.g. a March begin with an April end.
			if (_beginDate.Month == _endDate.Month)
				return _beginDate.Month;
			else
				return -1;
		}

		public int BeginDayOfYear()
		{
			return _beginDate.DayOfYear;
		}

		public byte[] Serialize()
		{
			var stream = new MemoryStream();

			// Only the element count 10 is written first; the STRUCTURE tag reported by DataType
			// is not written here. Each field then carries its own type tag, in the order
			// Deserialize reads them.
			stream.Append((byte)10);
			stream.Append(_index.SerializeWithType());
			stream.Append(_enable.SerializeWithType());
			stream.Append(_scriptLogicalName.SerializeWithType());
			stream.Append(_scriptSelector.SerializeWithType());
			stream.Append(_switchTime.SerializeWithType());
			stream.Append(_validityWindow.SerializeWithType());
			stream.Append(_execWeekDays.SerializeWithType());
			stream.Append(_execSpecDays.SerializeWithType());
			stream.Append(_beginDate.SerializeWithType());
			stream.Append(_endDate.SerializeWithType());

			return stream.ToArray();
		}

		public long Deserialize(byte[] buffer, long offset)
		{
			// An empty buffer returns 0 consumed bytes without reading.
			if (!buffer.Any())
				return 0;

			var stream = new MemoryStream(buffer);
			// The new stream starts at 0, so seeking from Current places it exactly at offset.
			stream.Seek(offset, SeekOrigin.Current);

			if (stream.ReadByte() != 2)
				throw new FormatException(@"Тип данных не равен структуре");

			if (stream.ReadByte() != 10)
				throw new FormatException(@"Количество элементов структуры не равно 10");

			stream.Deserialize(ref _index);
			stream.Deserialize(ref _enable);
			// Composite fields parse from the shared buffer and return the length they consumed,
			// which is then skipped on the stream to stay aligned for the next field.
			stream.Seek(_scriptLogicalName.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Deserialize(ref _scriptSelector);
			stream.Seek(_switchTime.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Deserialize(ref _validityWindow);
			stream.Seek(_execWeekDays.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Seek(_execSpecDays.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Seek(_beginDate.Deserialize(buffer, stream.Position), SeekOrigin.Current);
			stream.Seek(_endDate.Deserialize(buffer, stream.Position), SeekOrigin.Current);

			// Bytes consumed by this entry; e.g. starting at offset 5 and ending at position 60
			// returns 55.
			return stream.Position - offset;
		}

		public void SetUnyearTimes(int dayBegin, int dayEnd)
		{
			// Both dates are rebuilt from day-of-year numbers, replacing any yearly periodic
			// marking.
			_beginDate = OctetDate.FromDayOfYear(dayBegin);
			_endDate = OctetDate.FromDayOfYear(dayEnd);
		}

        public bool Equals(ScheduleTableEntry other)
        {
            // Null is never equal and the same reference always is; otherwise all ten values
            // compare through their properties, so dates compare as DateTime and the logical name
            // as a string.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return BeginDate == other.BeginDate
            && Enable == other.Enable
            && EndDate == other.EndDate
            && ExecSpecDays == other.ExecSpecDays
            && ExecWeekDays == other.ExecWeekDays
            && Number == other.Number
            && ScriptLogicalName == other.ScriptLogicalName
            && ScriptSelector == other.ScriptSelector
            && SwitchTime == other.SwitchTime
            && ValidityWindow == other.ValidityWindow;
        }
    }
}
