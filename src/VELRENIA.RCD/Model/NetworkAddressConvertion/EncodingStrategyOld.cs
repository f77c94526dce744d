/*
 * Encodes counter type, display type, manufacture month and device number into a 32-bit network
 * address and back, and converts between that data and the eight-digit YYMMNNNN text form. Pack
 * fills the bit-field Holder and passes it to ToFourBytesArray, and Unpack reads the same fields
 * back with shifts and masks. The month is stored as a count of months in which January 2013 is 1,
 * so GetMonthsAmountFromJanuary2013 and GetDateFromMonthAmount must stay inverses. Parse calls
 * CheckAddress first and throws on anything it rejects.
 */
using System;
using BitFieldUtils;
using RCD.Model;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
	class EncodingStrategyOld : INetworkAddressEncodingStrategy
	{
		/// <summary>
		/// Widths 4 + 5 + 9 + 14 make 32 bits; Unpack takes the fields from bits 0, 4, 9 and 18 in
		/// this order.
		/// </summary>
		struct Holder
		{
			//Тип счётчика
			[BitfieldLength(4)]
			public uint counterType;
			//Тип дисплея
			[BitfieldLength(5)]
			public uint displayType;
			//месяцы выпуска
			[BitfieldLength(9)]
			public uint monthAmount;
			//Номер приборов в рамках месяца выпуска
			[BitfieldLength(14)]
			public uint deviceNumber;

		}

		#region INetworkAddressEncodingStrategy members

		public void Pack(CounterType counterType, DisplayType displayType, DateTime manufactured, int deviceNumber, out byte[] rawNetworkAddress)
		{
			var holder = new Holder()
			{
				counterType = (uint)counterType,
				displayType = (uint)displayType,
				monthAmount = (uint)GetMonthsAmountFromJanuary2013(manufactured),
				deviceNumber = (uint)deviceNumber
			};

			rawNetworkAddress = holder.ToFourBytesArray();
		}

		public void Unpack(uint rawNetworkAddress, out CounterType counterType, out DisplayType displayType, out DateTime manufactured, out int deviceNumber)
		{
			int counterTypeInt = (int)(rawNetworkAddress & 0x0F);
			int displayTypeInt = (int)((rawNetworkAddress >> 4)& 0x1F);
			int monthAmount = (int)((rawNetworkAddress >> 9) & 0x1FF);
			int decodedDeviceNumber = (int)((rawNetworkAddress >> (18)) & 0x3FFF);


			// IntToEnum throws on undefined counter or display numbers, and that or any other
			// failure surfaces as one general exception.
			try
			{
				counterType = Utils.IntToEnum<CounterType>(counterTypeInt);
				displayType = Utils.IntToEnum<DisplayType>(displayTypeInt);
				manufactured = GetDateFromMonthAmount(monthAmount);
				if (decodedDeviceNumber < 0 && decodedDeviceNumber > 9999) throw new FormatException();
				deviceNumber = decodedDeviceNumber;
			}
			catch(Exception)
			{
				throw new Exception("Обнаружена поверждённая структура сетевого адреса");
			}
		}

		public bool CheckAddress(string networkAddress)
		{
			// Accepts YYMMNNNN with year 13–17, month 1–12 and number 1–9999, e.g. "15030042".
			// Null, wrong length or non-digit text gives false.
			if (string.IsNullOrEmpty(networkAddress) || networkAddress.Length != 8)
				return false;

			try
			{
				int year = int.Parse(networkAddress.Substring(0, 2));
				int month = int.Parse(networkAddress.Substring(2, 2));
				int number = int.Parse(networkAddress.Substring(4, 4));

				if (year < 13 || year > 17)//год до 2017, поскольку после 2017 пошли иные правила кодирования
					return false;

				if (month < 1 || month > 12)
					return false;

				if (number < 1 || number > 9999)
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
			int month = int.Parse(networkAddress.Substring(2, 2));
			// The text carries no day, so the date is set to the first of the month.
			manufactured = new DateTime(year + 2000, month, 1);
			deviceNumber = int.Parse(networkAddress.Substring(4, 4));
		}

		public string ToString(DateTime manufactured, int deviceNumber)
		{
			// The year's last two digits come from Substring, and D2 and D4 pad the month and
			// number, so March 2015 with device 42 gives "15030042".
			string year = manufactured.Year.ToString().Substring(2, 2);

			return string.Format("{0:D2}{1:D2}{2:D4}", year, manufactured.Month, deviceNumber); ;
		}

		#endregion

		private int GetMonthsAmountFromJanuary2013(DateTime manufactured)
		{
			int year = 2013;
			// Example: March 2015 gives (2015 − 2013) × 12 + 3 = 27 and January 2013 gives 1. Any
			// earlier date makes the count drop below 1 and throws.
			int monthAmount = (manufactured.Year - year) * 12 + manufactured.Month;
			if (monthAmount < 1) throw new InvalidCastException("invalid manufactured date");
			return monthAmount;
		}

		private DateTime GetDateFromMonthAmount(int monthAmount)
		{
			if (monthAmount < 1 && monthAmount > 127)
				throw new InvalidCastException("invalid month amount");

			// Inverse of the month count: 27 gives January 2013 plus 26 months, which is 1 March
			// 2015.
			return new DateTime(2013,1,1).AddMonths(monthAmount-1);
		}
	}
}
