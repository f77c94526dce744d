using System;
using RCD.Model;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
	/// <summary>
	/// Общий интерфейс для разных алгоритмов преобразования
	/// </summary>
	public interface INetworkAddressEncodingStrategy
	{
		/// <summary>
		/// Десериализация сетевого адреса
		/// </summary>
		/// <param name="rawNetworkAddress">сетевой адрес</param>
		/// <param name="counterType">тип счётчика</param>
		/// <param name="displayType">тип дисплея</param>
		/// <param name="manufactured">дата выпуска</param>
		/// <param name="deviceNumber">счётчик приборов</param>
		void Unpack(uint rawNetworkAddress,out CounterType counterType, out DisplayType displayType, out DateTime manufactured, out int deviceNumber);
		/// <summary>
		/// Сериализация сетевого адреса
		/// </summary>
		/// <param name="counterType">тип счётчика</param>
		/// <param name="displayType">тип дисплея</param>
		/// <param name="manufactured">дата выпуска</param>
		/// <param name="deviceNumber">счётчик приборов</param>
		/// <param name="rawNetworkAddress">сетевой адрес</param>
        void Pack(CounterType counterType, DisplayType displayType, DateTime manufactured, int deviceNumber, out byte[] rawNetworkAddress);
		/// <summary>
		/// Метод для синтаксического разбора строкового представления сетевого адреса
		/// </summary>
		/// <param name="networkAddress">сетевой адрес</param>
		/// <param name="manufactured">дата выпуска</param>
		/// <param name="deviceNumber">счётчик приборов</param>
		void Parse(string networkAddress, out DateTime manufactured, out int deviceNumber);
		/// <summary>
		/// Метод для проверки сетевого адреса на корректность
		/// </summary>
		/// <param name="networkAddress">проверяемый адрес</param>
		/// <returns>false на некорректный networkAddress</returns>
		bool CheckAddress(string networkAddress);
		/// <summary>
		/// Станадартная переопределённая функция для получения строкового адреса сетевых адресов
		/// </summary>
		/// <param name="manufactured">дата выпуска</param>
		/// <param name="deviceNumber">счётчик приборов</param>
		/// <returns>готовый к прочтению строковый сетевой адрес</returns>
		string ToString(DateTime manufactured, int deviceNumber);

	}
}
