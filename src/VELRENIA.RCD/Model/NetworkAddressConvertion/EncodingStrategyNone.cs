using System;
using System.Diagnostics.CodeAnalysis;
using RCD.Model;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
	/// <summary>
	/// Стратегия без определённого алгоритма преобразования.
	/// Для режима просмотра адреса другого прибора.
	/// </summary>
	internal class EncodingStrategyNone :INetworkAddressEncodingStrategy
	{
		/// <summary>
		/// Всегда false.
		/// </summary>
		/// <param name="networkAddress">Не используется.</param>
		/// <returns>Всегда false.</returns>
		public bool CheckAddress(string networkAddress)
		{
			// Because this always fails, version detection never picks this strategy.
			return false;
		}

		/// <summary>
		/// Не выполняется.
		/// </summary>
		/// <param name="counterType">--</param>
		/// <param name="displayType">--</param>
		/// <param name="manufactured">--</param>
		/// <param name="deviceNumber">--</param>
		/// <param name="rawNetworkAddress">--</param>
		public void Pack(CounterType counterType, DisplayType displayType, DateTime manufactured, int deviceNumber, out byte[] rawNetworkAddress)
		{
			rawNetworkAddress = new byte[4];
		}

		/// <summary>
		/// Не выполняется.
		/// </summary>
		/// <param name="networkAddress">--</param>
		/// <param name="manufactured">--</param>
		/// <param name="deviceNumber">--</param>
		public void Parse(string networkAddress, out DateTime manufactured, out int deviceNumber)
		{
			manufactured = DateTime.MinValue;
			deviceNumber = 0;
		}

		/// <summary>
		/// Set by Unpack and shown by ToString. It is null until Unpack has run.
		/// </summary>
		private string _rawString;

		#pragma warning disable 108
		public string ToString(DateTime manufactured, int deviceNumber)
		{
			return "Некорректный " + _rawString;
		}

		public void Unpack(uint rawNetworkAddress, out CounterType counterType, out DisplayType displayType, out DateTime manufactured, out int deviceNumber)
		{
			counterType = CounterType.Unknown;
			displayType = DisplayType.None;
			manufactured = DateTime.MinValue;
			deviceNumber = 0;
			// Hex of the raw address in the machine's byte order, which is little-endian on x86.
			_rawString = Utils.ByteArrayToHexString(BitConverter.GetBytes(rawNetworkAddress));
		}
	}
}
