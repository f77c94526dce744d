/*
 * Encodes a meter's counter type, display type, manufacture week and device number into a 32-bit
 * network address and back. It also converts between that data and the eight-digit YYWWNNNN text
 * form. Pack fills a bit-field Holder and hands it to ToFourBytesArray, and Unpack reads the same
 * fields back with masks and shifts. The 23-bit date field is built by EncodeDateAndCounter and
 * read by DecodeDateAndCounter, so the two must stay exact inverses. Parse calls CheckAddress
 * first, so any string it accepts has already passed the range checks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VELRENIA.Utils;
using RCD.Model;
using BitFieldUtils;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
	/// <summary>
	/// Алгоритм преобразования чисел из сетевого к строковому представлению и обратно
	/// применяющийся с 2018 года.
	/// </summary>
	class EncodingStrategyNew:INetworkAddressEncodingStrategy
	{
		/// <summary>
		/// Unpack reads counterType from the lowest four bits, displayType from the next five and
		/// dateAndCounter from the top 23 (4 + 5 + 23 = 32), so this order and these widths must
		/// match it.
		/// </summary>
		struct Holder
		{
			//Тип счётчика
			[BitfieldLength(4)]
			public uint counterType;
			//Тип дисплея
			[BitfieldLength(5)]
			public uint displayType;
			//дата выпуска и счётчик приборов
			[BitfieldLength(23)]
			public uint dateAndCounter;

		}

		#region Реализация INetworkAddressEncodingStrategy

		/// <summary>
		/// The enum numbers shown fit their fields: counter types go up to 7 in four bits and
		/// display types up to 4 in five bits.
		/// </summary>
		public void Pack(CounterType counterType, DisplayType displayType, DateTime manufactured, int deviceNumber, out byte[] rawNetworkAddress)
		{
			var holder = new Holder()
			{
				counterType = (uint)counterType,
				displayType = (uint)displayType,
				dateAndCounter = EncodeDateAndCounter(manufactured, deviceNumber)
			};

			rawNetworkAddress = holder.ToFourBytesArray();
		}

		public void Unpack(uint rawNetworkAddress, out CounterType counterType, out DisplayType displayType, out DateTime manufactured, out int deviceNumber)
		{
			// Example: counter type 5 and display type 1 give low nine bits 0x15 (1 << 4 | 5).
			int counterTypeInt = (int)(rawNetworkAddress & 0x0F);
			int displayTypeInt = (int)((rawNetworkAddress >> 4) & 0x1F);
			uint dateAndCounter = (rawNetworkAddress >> 9) & 0x007FFFFF;

			// Any failure is replaced by one general exception, so callers cannot tell which field
			// was bad; this includes an undefined enum number rejected by IntToEnum or an error
			// from date decoding.
			try
			{
				counterType = Utils.IntToEnum<CounterType>(counterTypeInt);
				displayType = Utils.IntToEnum<DisplayType>(displayTypeInt);
				DecodeDateAndCounter(dateAndCounter, out manufactured, out deviceNumber);
			}
			catch(Exception)
			{
				throw new Exception("Обнаружена поверждённая структура сетевого адреса");
			}
		}

		public bool CheckAddress(string networkAddress)
		{
			// Accepted form is exactly eight characters YYWWNNNN, e.g. "19100123": year 18–99,
			// week 1–53, device 1–9999. A null, short or non-numeric string returns false instead
			// of throwing.
			if (string.IsNullOrEmpty(networkAddress) || networkAddress.Length != 8)
				return false;

			try
			{
				int year = int.Parse(networkAddress.Substring(0, 2));
				int week = int.Parse(networkAddress.Substring(2, 2));
				int devNum = int.Parse(networkAddress.Substring(4, 4));

				if (year < YearOfBegining || year > YearOfEnding)
					return false;

				if (week < MinWeek || week > MaxWeek)
					return false;

				if (devNum < MinDeviceNumber || devNum > MaxDeviceNumber)
					return false;
			}
			catch
			{
				return false;
			}

			return true;
		}

		public void Parse(string networkAddress, out DateTime manufactured, out int deviceNumber)
		{
			if (!CheckAddress(networkAddress))
				throw new ArgumentException("invalid network address");

			int year = int.Parse(networkAddress.Substring(0, 2));
			int week = int.Parse(networkAddress.Substring(2, 2));

			// The two-digit year is taken as 20YY, and the date is whatever WeekOfYearToDateTime
			// gives for that week.
			manufactured = DateTimeExtensions.WeekOfYearToDateTime(year + 2000, week);
			deviceNumber = int.Parse(networkAddress.Substring(4, 4));
		}

		#pragma warning disable 108

		/// <summary>
		/// The last two digits of a four-digit year are joined with the week padded to two digits
		/// and the device number padded to four, so 2019, week 10, device 123 gives "19100123".
		/// </summary>
		public string ToString(DateTime manufactured, int deviceNumber)
		{
			string addrYear = manufactured.Year.ToString().Substring(2, 2);
			string addrWeek = manufactured.GetWeekOfYear().ToString().PadLeft(2, '0');
			string addrDevCounter = deviceNumber.ToString().PadLeft(4, '0');

			return addrYear + addrWeek + addrDevCounter;
		}
		#pragma warning restore

		#endregion

		#region Private

		/// <summary>
		/// Mixed-radix number, e.g. 2019, week 10, device 123: (2019 − 2000 − 13) % 15 = 6, then 6
		/// × 53 + 9 = 327, then 327 × 10000 + 123 = 3270123. The largest value, 15 × 53 × 10000 =
		/// 7950000, stays under 2^23, so it fits the 23-bit field.
		/// </summary>
		private uint EncodeDateAndCounter(DateTime manufactured, int deviceNumber)
		{
			uint weekOfYear = (uint)manufactured.GetWeekOfYear();
			//Формула для получения 32-битного числа
			uint dateAndCounter = (((uint)(manufactured.Year - 2000 - YearOfCut) % CapacityYears) * CapacityWeeks +
				(weekOfYear - 1)) * CapacityDevices + (uint)deviceNumber;

			// Rotates the 23-bit value: its top nine bits move to the bottom and its low 14 bits
			// move up by nine. For 3270123 the top part is 199 and the low part 9707, giving 9707
			// × 512 + 199 = 4970183.
			dateAndCounter = (((dateAndCounter >> 14) & 0x000001FF) | ((dateAndCounter & 0x00003FFF) << 9));

			return dateAndCounter;
		}

		private void DecodeDateAndCounter(uint DateAndCounter, out DateTime manufactured, out int deviceNumber)
		{
			uint tmp = DateAndCounter;
			// Undoes the rotation in EncodeDateAndCounter, so 4970183 becomes 3270123 again.
			tmp = ((tmp & 0x000001FF) << 14) |((tmp >> 9) & 0x00003FFF);

			// Splits by the same capacities: 3270123 gives device 123 and date number 327, then
			// week 327 % 53 + 1 = 10 and year (327 − 9) / 53 + 13 = 19, i.e. 2019. For values made
			// by EncodeDateAndCounter the year comes back in 2013–2027, because it was stored
			// modulo 15.
			deviceNumber = (int)(tmp % CapacityDevices);
			long dateNumber = ((long)tmp - deviceNumber) / CapacityDevices;

			int weekOfYear = (int)((dateNumber % CapacityWeeks) + 1);
			int year = (int)((dateNumber - (weekOfYear - 1)) / CapacityWeeks + YearOfCut);

			manufactured = DateTimeExtensions.WeekOfYearToDateTime(year + 2000, weekOfYear);
		}
		#endregion

		#region Ограничения на работу с сетевым адресом
		//Год начала и конца кодируемого дипазона
		private const int YearOfBegining = 18;
		/// <summary>
		/// The text checks allow years 18 to 99, independent of the 15-year span the binary field
		/// can return.
		/// </summary>
		private const int YearOfEnding = 99;
		//Возможные неделя и номера счётчиков по рекомендации НПА
		private const int MinWeek = 1;
		private const int MaxWeek = 53;
		private const int MinDeviceNumber = 1;
		private const int MaxDeviceNumber = 9999;
		//Год начала отсчёта и ёмкости полей кодируемого числа
		private const int YearOfCut = 13;
		/// <summary>
		/// These are the radixes of the number built in EncodeDateAndCounter, so changing any of
		/// them changes every encoded address.
		/// </summary>
		private const uint CapacityYears = 15;
		private const uint CapacityWeeks = 53;
		private const uint CapacityDevices = 10000;
		#endregion
	}
}
