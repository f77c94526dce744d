using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VELRENIA.RCD.Model
{
	#region Enumerations

	/// <summary>
	/// Command byte, found at index 4 of both sent and received frames.
	/// </summary>
	public enum DisplayCommandType : byte
	{
		/// <summary>
		/// Приветствие
		/// </summary>
		Start = 1,
		/// <summary>
		/// Запрос на чтения конфигурации
		/// </summary>
		ReadCfg,
		/// <summary>
		/// Запрос на запись конфигурации
		/// </summary>
		WriteCfg,
		/// <summary>
		/// Подтверждение записи конфигурации
		/// </summary>
		SaveCfg,
		/// <summary>
		/// Запрос по радиоинтерфейсу
		/// </summary>
		RequestRF,
		/// <summary>
		/// Запрос на получение данных об уровне приёма для МБ-02
		/// </summary>
		ReadRSSI = 0x07,
		/// <summary>
		/// Команда версии ПО
		/// </summary>
		SoftwareVersion = 9,
		/// <summary>
		/// Выполнить рестарт
		/// </summary>
		Restart = 0x0a
	}

	/// <summary>
	/// Команды для обмена данными по радиоинтерфейсу МБ-02
	/// </summary>
	/// <remarks>76543210
	/// [0=0|1=1]000 0000
	/// FromDeviceRequest =0000 0000 - от устройства к порту - запрос
	/// FromDevieAnswert =0000 01001 - от устройства к порту - подтверждение
	/// FromPortRequest  =0010 0000 - from port to device
	/// FromPortAnswert  =0010 0100 - from port to device
	/// </remarks>
	public enum HightRFCID : byte
	{
		/// <summary>
		/// Запрос от устройства
		/// </summary>
		FromDeviceRequest = 0,
		FromDeviceAnswert = 4,
		FromPortRequest = 32,
		FromPortAnswert = 36
	}

	#endregion

	#region Interface
	/// <summary>
	/// Общий интерфейс для взаимодействия с дисплеем любым способом
	/// </summary>
	public interface IDisplayProtocol
	{
		/// <summary>
		/// Проверяет ответ на корректность
		/// </summary>
		/// <param name="reply">проверяемый ответ</param>
		bool IsAnswerOk(IList<byte> reply);

		/// <summary>
		/// Получить версию ПО дисплея
		/// </summary>
		/// <param name="answer">ответ</param>
		/// <returns>Строка версии ПО устройства</returns>
		string GetSoftwareVersion(byte[] answer);

		/// <summary>
		/// Получить RSSI устройства
		/// </summary>
		/// <param name="answer">ответ</param>
		/// <returns>RSSI</returns>
		SByte GetRSSI(byte[] answer);

		/// <summary>
		/// Извлечь данные конфигурации из ответа    
		/// </summary>        
		/// <param name="answer">ответ сервера</param>
		/// <param name="dataLen">Длина полезных данных.</param>
		Int32 GetParamValue(byte[] answer, int dataLen = 4);

		/// <summary>
		/// Проверка значения параметра
		/// </summary>
		/// <param name="answer">Ответ</param>
		/// <param name="value">Проверяемое значение</param>
		/// <returns>True если значение параметра совпадает с проверяемым значением</returns>
		Boolean CheckParamValue(byte[] answer, Int32 value);

		/// <summary>
		/// Проверяет сетевой адрес счетчика
		/// </summary>
		/// <param name="answer">ответ</param>
		/// <param name="expected">ожидаемый серийный номер</param>
		/// <returns>True, если ответ совпадает с ожидаемым (VersionADN)</returns>
		bool CheckCounterAddress(byte[] answer, byte[] expected);
		/// <summary>
		/// Проверяет сетевой адрес дисплея
		/// </summary>
		/// <param name="answer">ответ</param>
		/// <param name="expected">ожидаемый серийный номер</param>
		/// <returns>True, если ответ совпадает с ожидаемым (VersionADN/DisplADN)</returns>
		bool CheckDisplayAddress(byte[] answer, byte[] expected);

		/// <summary>
		/// Запрос на чтения конфигурации
		/// </summary>
		/// <param name="param">интересующий параметр</param>
		/// <param name="useRF">использовать радиоинтерфейс</param>
		/// <param name="place">Память для чтения. По-умолчанию Ram.</param>
		/// <returns>Запрос для отправки в порт</returns>
		byte[] ReadConfigQuery(ConfigParameter param, bool useRF, MemoryPlace place = MemoryPlace.Ram);

		/// <summary>
		/// Запрос на запись конфигурации
		/// </summary>
		/// <param name="param">Записываемый параметр</param>
		/// <param name="data">Данные для записи</param>
		/// <param name="useRF">использовать радиоинтерфейс</param>
		/// <returns>Запрос для отправки в порт</returns>
		byte[] WriteConfig(ConfigParameter param, byte[] data, bool useRF);

		/// <summary>
		/// Запрос на подтверждение записи
		/// </summary>
		/// <param name="useRF">использовать радиоинтерфейс</param>
		/// <returns>Запрос для отправки в порт</returns>
		byte[] SaveConfig(bool useRF);

		/// <summary>
		/// Запрос получения версии ПО устройства
		/// </summary>
		/// <returns>Запрос для отправки в порт</returns>
		byte[] ReadSoftwareVersionQuery();

		/// <summary>
		/// Запрос получения уровня RSSI устройства
		/// </summary>
		/// <returns>Запрос для отправки в порт</returns>
		byte[] ReadRSSIQuery();

		/// <summary>
		/// Запрос на перезагрузку
		/// </summary>
		byte[] Restart();
	}

	#endregion
	
}
