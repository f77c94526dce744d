using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;


namespace VELRENIA.RCD.Model
{
	public static class Utils
	{
		/// <summary>
		/// Each byte becomes two uppercase hex digits and a space, so the result ends with a
		/// trailing space. For example, {0x0A, 0xFF} gives "0A FF ".
		/// </summary>
		public static string ByteArrayToHexString(byte[] bytes)
		{
			var sb = new StringBuilder(bytes.Length*2);
			foreach (byte t in bytes)
			{
				sb.Append("0123456789ABCDEF"[t >> 4]);
				sb.Append("0123456789ABCDEF"[t & 0xF]);
				sb.Append(' ');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Spaces, tabs and line breaks are ignored. Digits are read in pairs, and an odd last
		/// character throws.
		/// </summary>
		public static byte[] HexStringToByteArray(string hex)
		{
			string tmp = hex.Replace(" ", String.Empty);
			tmp = tmp.Replace("\r", String.Empty);
			tmp = tmp.Replace("\n", String.Empty);
			tmp = tmp.Replace("\t", String.Empty);
			var res = new byte[tmp.Length / 2];
			// Indexed by the character code minus '0'. Entries 0-9 are digits, 10-16 cover the
			// characters ':' to '@', and 17-22 are 'A'-'F'. Any other character throws
			// IndexOutOfRangeException.
			var tmpvalue = new int[]
							   {
								0,
								1,
								2,
								3,
								4,
								5,
								6,
								7,
								8,
								9,
								0,
								0,
								0,
								0,
								0,
								0,
								0,
								10,
								11,
								12,
								13,
								14,
								15
							   };
			int i = 0, j = 0;
			while (j < tmp.Length)
			{
				res[i] = (byte)((tmpvalue[Char.ToUpper(tmp[j])-48] << 4) | (tmpvalue[Char.ToUpper(tmp[j + 1])-48]));
				j += 2;
				i++;
			}
			return res;
		}
		///<param name="value">Преобразуемое int значение в Enum-представление.</param>
		///<typeparam name="T">Тип требуемого Enum-преставления.</typeparam>
		///<returns>Enum-представление T значения value.</returns>
		///<exception cref="System.InvalidCastException">При неудачной попытке приведения int к Enum.</exception>
		public static T IntToEnum<T>(int value) where T: struct 
		{
			// An undefined value throws instead of producing an enum value with no name.
			if (Enum.IsDefined(typeof(T), value))
				return (T)Enum.ToObject(typeof (T), value);

			throw new InvalidCastException();

		}
		///<param name="value">Преобразуемое string значение в Enum-представление</param>
		///<param name="ignoreCase">Не учитывать регистр при преобразовании</param>
		///<typeparam name="T">Тип требуемого Enum-преставления.</typeparam>
		///<returns>Enum-представление T значения value. В случае неудачного приведения возвращает значение, принятое по-умолчанию для данного перечисления</returns>
		public static T StringToEnumOrDefault<T>(string value, bool ignoreCase) where T:struct 
		{
			T result;
			// Failing or null input gives default(T), which is the member equal to 0.
			if (Enum.TryParse<T>(value, ignoreCase, out result))
				return result;
			return default(T);
		}
	}
}
