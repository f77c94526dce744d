/*
 * Reads a manufacturing date from a 14-character meter serial number. Characters 6–7 hold the year
 * minus 2000 and characters 8–9 hold a number.
 */
using System;

namespace VELRENIA.Utils
{
	public class MeterSerialNumberConverter
	{
		private const int SerialNumberLength = 14;

		public static string SerialNumberToDate(string serialNumber)
		{
			// Bad input produces an error string instead of an exception.
			if (!IsValid(serialNumber))
				return "error in " + serialNumber;
			string yearStr;
			string weekOrMonthStr;
			GetDateStr(serialNumber, out yearStr, out weekOrMonthStr);
			var year = Int32.Parse(yearStr) + 2000;
			// Before 2018 the two digits are returned unchanged. From 2018 onward they are treated
			// as a week number and turned into a month. Example: year digits 19 and week 05 give
			// 2019, first Thursday 3 January plus 4 weeks is 31 January, so the result is
			// "01.2019".
			if(year < 2018)
			{
				return String.Format("{0}.{1}", weekOrMonthStr, year);
			}
			var week = Byte.Parse(weekOrMonthStr);
			var month = VELRENIA.Utils.DateTimeExtensions.GetMonthByWeek(year, week);
			var monthStr = month.ToString().PadLeft(2, '0');
			return String.Format("{0}.{1}",monthStr, year);
		}

		private static bool IsValid(string serialNumber)
		{
			if(serialNumber.Length != SerialNumberLength)
				return false;
			string yearStr;
			string weekOrMonthStr;
			GetDateStr(serialNumber, out yearStr, out weekOrMonthStr);
			byte year;
			if (!Byte.TryParse(yearStr, out year))
				return false;
			byte y;
			if (!Byte.TryParse(weekOrMonthStr, out y))
				return false;
			return true;
		}

		private static void GetDateStr(string serialNumber, out string yearStr, out string weekOrMonthStr)
		{
			yearStr = serialNumber.Substring(6, 2);
			weekOrMonthStr = serialNumber.Substring(8, 2);
		}
	}


}
