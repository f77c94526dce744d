/*
 * Holds one device's network address fields with the encoding strategy for its algorithm version,
 * and turns them into four raw bytes or into text. The fields are counter type, display type,
 * manufacture date and device number. It is built either from a raw 32-bit address, which the
 * strategy unpacks at once, or from an address string through the static Create methods.
 * AnalyseAlgorithmVersion picks a version by decoding with both known strategies and keeping the
 * one whose text passes its own check. A serial number is the eight-character address text behind
 * a six-character filler, 14 characters in all.
 */
using System;
using RCD.Model;

namespace VELRENIA.RCD.Model.NetworkAddressConvertion
{
    public class NetworkAddressBuilder
    {
        /// <summary>
        /// Six characters long, so GetNetworkAddressBySerialNumber and CheckSerialNumber strip
        /// exactly six before the address text.
        /// </summary>
        private const string MeterModelFiller = "______";

        /// <summary>
        /// Kept for the builder's whole life because EncodingStrategyNone stores the raw bytes
        /// during Unpack and shows them in its ToString; a fresh instance would not have them.
        /// </summary>
        private INetworkAddressEncodingStrategy _strategy;

        private CounterType _counterType;
        private DisplayType _displayType;
        private DateTime _manufacturedDate;
        private int _deviceNumber;

        /// <summary>
        /// Конструктор по сырому (uint) сетевому адресу.
        /// </summary>
        /// <param name="rawNetworkAddress">Сырой сетевой адрес.</param>
        /// <param name="ver">Версия алгоритма кодирования сырого сетевого адреса.</param>
        public NetworkAddressBuilder(AlgorithmVersion ver, uint rawNetworkAddress)
        {
            this.AlgorithmVersion = ver;
            _strategy = GetStrategy(ver);
            // Unpack throws on undefined counter or display numbers, so a damaged raw address
            // fails here rather than later.
            _strategy.Unpack(rawNetworkAddress, out _counterType, out _displayType, out _manufacturedDate, out _deviceNumber);
        }

        /// <summary>
        /// Конструктор по известным параметрам.
        /// </summary>
        private NetworkAddressBuilder(AlgorithmVersion ver, CounterType counterType, DisplayType displayType, DateTime manufactured, int deviceNumber)
        {
            this.AlgorithmVersion = ver;
            _strategy = GetStrategy(ver);
            _counterType = counterType;
            _displayType = displayType;
            _manufacturedDate = manufactured;
            _deviceNumber = deviceNumber;
        }

        /// <summary>
        /// Преобразует сетевой адрес в последовательность байт в соотвествии с алгоритмом.
        /// </summary>
        /// <returns>Массив байт из 4 элементов.</returns>
        public byte[] ToByteArray()
        {
            byte[] rawNetworkAddress;
            _strategy.Pack(_counterType, _displayType, _manufacturedDate, _deviceNumber, out rawNetworkAddress);
            return rawNetworkAddress;
        }

        /// <summary>
        /// Получить полный серийный номер.
        /// </summary>
        /// <returns>Строковое представление серийного номера.</returns>
        public string GetSerialNumber()
        {
            return string.Format("{0}{1}", MeterModelFiller, GetNetworkAddress());
        }

        /// <summary>
        /// Получить сетевой адрес из серийного номера.
        /// </summary>
        /// <param name="serialNumber">Серийный номер.</param>
        /// <returns>Сетевой адрес.</returns>
        public static string GetNetworkAddressBySerialNumber(string serialNumber)
        {
            // Drops the filler by length only; the first six characters are not compared with it.
            return serialNumber.Substring(MeterModelFiller.Length);
        }

        /// <summary>
        /// Метод для получения сетевого адреса дисплея индикации
        /// </summary>
        /// <param name="ver">версия алогоритма</param>
        /// <param name="networkAddress">сетевой адрес</param>
        /// <param name="display">тип дисплея</param>
        /// <param name="counter">тип счётчика</param>
        /// <returns>готовый к обработке API сетевой адрес</returns>
        public static NetworkAddressBuilder CreateDisplayNetworkAddress(AlgorithmVersion ver, string networkAddress, DisplayType display, CounterType counter)
        {
            DateTime dt;
            int devNum;
            // Parse throws ArgumentException for text its version rejects, while the None strategy
            // accepts anything and yields DateTime.MinValue and device 0.
            GetStrategy(ver).Parse(networkAddress, out dt, out devNum);
            return new NetworkAddressBuilder(ver, counter, display, dt, devNum);
        }

        /// <summary>
        /// Метод для получения сетевого адреса счётчика активной энергии
        /// </summary>
        /// <param name="ver">версия алогоритма</param>
        /// <param name="networkAddress">сетевой адрес</param>
        /// <param name="display">тип дисплея</param>
        /// <param name="counter">тип счётчика</param>
        /// <returns>готовый к обработке API сетевой адрес</returns>
        public static NetworkAddressBuilder CreateCounterNetworkAddress(AlgorithmVersion ver, string networkAddress, DisplayType display, CounterType counter)
        {
            // Builds the same address as for a display, but with DisplayType.None in the display
            // field.
            return CreateDisplayNetworkAddress(ver, networkAddress, DisplayType.None, counter);
        }

        public static bool CheckSerialNumber(AlgorithmVersion ver, string serialNumber)
        {
            // Example: "______19100123" has 14 characters, and "19100123" is passed to the chosen
            // strategy's check.
            if (string.IsNullOrEmpty(serialNumber) || serialNumber.Length != 14)
                return false;

            return GetStrategy(ver).CheckAddress(serialNumber.Substring(MeterModelFiller.Length));
        }

        public static AlgorithmVersion AnalyseAlgorithmVersion(uint rawAddress)
        {
            // Both constructors unpack the raw value, so undefined counter or display bits throw
            // here instead of giving None. Each decoded address is then rendered as text and
            // checked by its own strategy, and passing both raises a collision exception.
            var builder2018 = new NetworkAddressBuilder(AlgorithmVersion.Since2018, rawAddress);
            var builder2013 = new NetworkAddressBuilder(AlgorithmVersion.Since2013, rawAddress);
            bool address2013Ok = CheckNetworkAddress(AlgorithmVersion.Since2013, builder2013.GetNetworkAddress());
            bool address2018Ok = CheckNetworkAddress(AlgorithmVersion.Since2018, builder2018.GetNetworkAddress());

            if(address2013Ok && address2018Ok)
                throw new Exception("Обнаруженна коллизия");

            if (address2013Ok)
                return AlgorithmVersion.Since2013;

            if (address2018Ok)
                return AlgorithmVersion.Since2018;

            return AlgorithmVersion.None;
        }

        public static AlgorithmVersion AnalyseAlgorithmVersion(string serialNumber)
        {
            // The order does not change the result: the 2013 check needs year 13–17 and the 2018
            // check year 18–99, so no serial passes both.
            if (CheckSerialNumber(AlgorithmVersion.Since2013, serialNumber))
                return AlgorithmVersion.Since2013;

            if (CheckSerialNumber(AlgorithmVersion.Since2018, serialNumber))
                return AlgorithmVersion.Since2018;

            return AlgorithmVersion.None;
        }


        private static bool CheckNetworkAddress(AlgorithmVersion ver, string networkAddress)
        {
            return GetStrategy(ver).CheckAddress(networkAddress);
        }

        /// <summary>
        /// A new strategy is created on each call, and an AlgorithmVersion outside the three known
        /// values throws.
        /// </summary>
        private static INetworkAddressEncodingStrategy GetStrategy(AlgorithmVersion ver)
        {
            if (ver == AlgorithmVersion.Since2013)
                return new EncodingStrategyOld();

            if (ver == AlgorithmVersion.Since2018)
                return new EncodingStrategyNew();

            if(ver == AlgorithmVersion.None)
                return new EncodingStrategyNone();

            throw new NotImplementedException("Версия алгоритма кодирования сетевого адреса не установлена");
        }

        private string GetNetworkAddress()
        {
            return this._strategy.ToString(_manufacturedDate, _deviceNumber);
        }

        public DisplayType DisplayType
        {
            get { return _displayType; }
        }

        public CounterType CounterType
        {
            get { return _counterType; }
        }

        public AlgorithmVersion AlgorithmVersion { get; private set; }

        /// <summary>
        /// Two-digit year, e.g. 19 for 2019.
        /// </summary>
        public byte Year { get { return (byte)(_manufacturedDate.Year - 2000); } }
    }
}
