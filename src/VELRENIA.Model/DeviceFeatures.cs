/*
 * Parses the same order code format as DeviceCodeInfo into an immutable object, reading each field
 * from its position after splitting on '-' rather than with a character cursor. Parse determines
 * the device name and type, accuracy, voltage, current pair and protocol. It turns the interface,
 * auxiliary and body tokens into boolean arrays with CreateBitMask. The private constructor then
 * maps those arrays onto fields by fixed index. TryParse is the public entry and turns any
 * exception into null, while a code that is merely short yields an instance with default values.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
    public class DeviceFeatures
    {
        /// <summary>
        ///  Тип устройства (по умолчанию -1)
        /// </summary>
        public readonly int DeviceType;

        /// <summary>
        /// Название устройства для отображения (по умолчанию "Неизвестное устройство")
        /// </summary>
        public readonly string DisplayName;

        /// <summary>
        /// Класс точности (по умолчанию "?/?")
        /// </summary>
        public readonly string Accuracy;

        /// <summary>
        /// Номинальное напряжение (по умолчанию 0.0)
        /// </summary>
        public readonly float NominalVoltage;

        /// <summary>
        /// Номинальный ток (по умолчанию 0)
        /// </summary>
        public readonly int NominalAmperage;

        /// <summary>
        /// Максимальный ток (по умолчанию 0)
        /// </summary>
        public readonly int MaxAmperage;

        /// <summary>
        /// 0, 1 or 2, counted from the keys "R" and "RR" in the interface token.
        /// </summary>
        public readonly int CountRS485;
        public readonly bool HasPLC;
        /// <summary>
        /// Each Version field is 1 when the key with the "1" suffix is present, otherwise 0.
        /// </summary>
        public readonly int VersionPLC;
        public readonly bool HasCAN;
        public readonly bool HasEthernet;
        public readonly bool HasZigBee;
        public readonly int VersionZigBee;
        public readonly bool HasRF;
        public readonly int VersionRF;
        public readonly bool HasGSM;
        public readonly int VersionGSM;
        public readonly bool HasRelay;
        public readonly bool HasAuxRelay;
        public readonly int VersionAuxRelay;
        public readonly bool HasPulseInput;
        public readonly bool HasTS;
        public readonly bool HasNeutralControl;
        public readonly bool ForOutdoorInstallation;
        public readonly bool HasZigBeeSlot;
        public readonly bool HasRFSlot;
        public readonly bool HasGSMSlot;

        /// <summary>
        /// Протокол обмена (по умолчанию "Не определен")
        /// </summary>
        public readonly string Protocol;

        #region Default properties
        private const string DefaultDevice = "Неизвестное устройство";
        private const int DefaultDeviceType = -1;
        private const string DefaultProto = "Не определен";
        private const string DefaultAccuracy = "?/?";
        #endregion

        /// <summary>
        /// Создает битовую маску (массив bool-ов) на основе строки <paramref name="maskSource"/> и наборов <paramref name="keys"/>
        /// Размерность массива равна (кол-во keys)
        /// Каждый бит массива соответсвует ключу из массива <paramref name="keys"/>
        /// Бит равен true, если соответствующий ключ содержится в строке <paramref name="maskSource"/>, false иначе
        /// </summary>
        private static bool[] CreateBitMask(string maskSource, string[] keys)
        {
            // Matching is by substring, so a longer key also switches on its prefix: "P1" sets
            // both "P" and "P1", and "RR" sets both "R" and "RR".
            var bits = new bool[keys.Length];
            for (var i = 0; i < keys.Length; i++)
            {
                bits[i] = maskSource.Contains(keys[i]);
            }
            return bits;
        }

        /// <summary>
        /// Попытка распарятить исполнение
        /// </summary>
        /// <param name="deviceCode">Исполнение</param>
        /// <returns>Результат распарсинг либо null в случае ошибки</returns>
        public static DeviceFeatures TryParse(string deviceCode)
        {
            DeviceFeatures features = null;
            try
            {
                features = Parse(deviceCode);
            }
            catch (Exception)
            {
                // Any exception from Parse yields null. Examples are a second token without a dot,
                // a non-numeric voltage, an unmatched current token, or a last token longer than
                // one character.
                return features;
            }
            return features;
        }

        /// <summary>
        /// Распарсить исполнение
        /// </summary>
        /// <param name="deviceCode">Исполнение</param>
        /// <returns>Результат распарсинг</returns>
        private static DeviceFeatures Parse(string deviceCode)
        {
            var tokens = deviceCode.Split('-');
            // Количество токенов при парсинге меньше 2х
            if (tokens.Count() < 2)
            {
                // With fewer than two tokens there is no device name, so the name, type, protocol
                // and accuracy all get their defaults.
                return new DeviceFeatures(DefaultDevice, DefaultDeviceType, DefaultProto, DefaultAccuracy);
            }

            // Признак и тип устройства по предполагаемому устройству
            var deviceSymbols = string.Format("{0}-{1}", tokens[0], tokens[1].Split('.')[0]);
            var devicetype = DefaultDeviceType;

            switch (deviceSymbols)
            {
                case "МИР С-04":
                    devicetype = Consts.VALNEVIA_S_04ID;
                    break;
                case "МИР С-05":
                    devicetype = Consts.VALNEVIA_S_05ID;
                    break;
                case "МИР С-07":
                    devicetype = Consts.VALNEVIA_S_07ID;
                    break;
                case "МК-01":
                    devicetype = Consts.VALNEVIA_MK_01ID;
                    break;
            }

            //количество токенов при парсинге меньше 6ти (заданы только символы устройства и часть параметров)
            if (tokens.Count() < 6)
            {
                // With fewer than six tokens, only the name and type are set; protocol and
                // accuracy keep their defaults, and numbers and flags stay zero or false.
                return new DeviceFeatures(deviceSymbols, devicetype);
            }

            var accuracyClass = string.Empty;
            // Reads the part after the first dot of the second token; a second token without a dot
            // throws here.
            switch (tokens[1].Split('.')[1])
            {
                case "02":
                    accuracyClass = "0,2/0,2";
                    break;
                case "05":
                    accuracyClass = "0,5/1,0";
                    break;
                case "05S":
                    accuracyClass = "0,5S/1,0";
                    break;
                case "10":
                    accuracyClass = "1,0/1,0";
                    break;
                case "1A":
                    accuracyClass = "1,0/С ненормированными погрешностями измерения Q, S, I, U, cos φ, f";
                    break;
                default:
                    accuracyClass = DefaultAccuracy;
                    break;
            }

            // float.Parse uses the current culture's number format. The value 57 is representable
            // exactly, so the equality test finds it and stores 57.7f.
            var nominalVoltage = float.Parse(tokens[2]);
            if (nominalVoltage == 57)
            {
                nominalVoltage = 57.7f;
            }

            // Token 3 must be exactly digits, '(', digits, ')': "5(80)" gives 5 and 80. Without a
            // match both group values are empty, int.Parse throws, and TryParse returns null.
            var matchAmperage = Regex.Match(tokens[3], "^(?<nominal>\\d+)\\((?<max>\\d+)\\)$");
            var ammerage = int.Parse(matchAmperage.Groups["nominal"].Value);
            var maxAmmerage = int.Parse(matchAmperage.Groups["max"].Value);

            var proto = string.Empty;
            // The protocol is always taken from the last token, which must be exactly one
            // character or char.Parse throws. An unknown letter gives the default text.
            switch (char.Parse(tokens.Last()))
            {
                case 'P':
                    {
                        proto = "протокол счетчиков НПО “Гамма” на основе протокола DLMS";
                        break;
                    }
                case 'D':
                    {
                        proto = "DLMS/COSEM";
                        break;
                    }
                case 'M':
                    {
                        proto = "Modbus";
                        break;
                    }
                case 'I':
                    {
                        proto = "МЭК";
                        break;
                    }
                default:
                    {
                        proto = DefaultProto;
                        break;
                    }
            }

            // Token 4 holds the interfaces; the key order must match the indexes the constructor
            // reads from communications.
            var interfaces = CreateBitMask(tokens[4], new[] { "R", "RR", "P", "P1", "C", "E", "Z", "Z1", "F", "F1", "G", "G1" });

            // Token positions depend on the token count. With 6 tokens, token 5 is the protocol
            // and both blocks are all false. With 7 tokens, token 5 holds the auxiliaries. With 8
            // or more, token 6 also holds the body options. Example: "AB-05.10-230-5(80)-RE-KI-P"
            // gives a relay and pulse input, with body flags false.
            var auxiliaries = tokens.Length > 6 ? CreateBitMask(tokens[5], new[] { "K", "S", "S1", "I", "T", "N" }) : new[] { false, false, false, false, false, false };
            var body = tokens.Length > 7 ? CreateBitMask(tokens[6], new[] { "E", "Z", "F", "G" }) : new[] { false, false, false, false };

            return new DeviceFeatures(deviceSymbols, devicetype, proto, accuracyClass, nominalVoltage, ammerage, maxAmmerage, interfaces, auxiliaries, body);
        }

        /// <summary>
        /// Each array is applied only when it is present and has its expected length (12, 6 or 4).
        /// Otherwise the fields it feeds keep false or 0.
        /// </summary>
        private DeviceFeatures(string displayName = DefaultDevice, int deviceType = DefaultDeviceType, string protocol = DefaultProto, string accuracyClass = DefaultAccuracy,
        float nominalVoltage = 0.0f, int nominalAmperage = 0, int maxAmperage = 0,
            bool[] communications = null, bool[] auxiliaries = null, bool[] body = null)
        {
            DisplayName = displayName;
            DeviceType = deviceType;
            Protocol = protocol;
            Accuracy = accuracyClass;
            NominalVoltage = nominalVoltage;
            NominalAmperage = nominalAmperage;
            MaxAmperage = maxAmperage;

            if (communications != null && communications.Count() == 12)
            {
                // "RR" counts 2 because both keys match; a lone "R" counts 1.
                CountRS485 = (communications[0] ? 1 : 0) + (communications[1] ? 1 : 0);
                HasPLC = communications[2];
                VersionPLC = communications[3] ? 1 : 0;
                HasCAN = communications[4];
                HasEthernet = communications[5];
                HasZigBee = communications[6];
                VersionZigBee = communications[7] ? 1 : 0;
                HasRF = communications[8];
                VersionRF = communications[9] ? 1 : 0;
                HasGSM = communications[10];
                VersionGSM = communications[11] ? 1 : 0;
            }

            if (auxiliaries != null && auxiliaries.Count() == 6)
            {
                HasRelay = auxiliaries[0];
                HasAuxRelay = auxiliaries[1];
                VersionAuxRelay = auxiliaries[2] ? 1 : 0;
                HasPulseInput = auxiliaries[3];
                HasTS = auxiliaries[4];
                HasNeutralControl = auxiliaries[5];
            }

            if (body != null && body.Count() == 4)
            {
                ForOutdoorInstallation = body[0];
                HasZigBeeSlot = body[1];
                HasRFSlot = body[2];
                HasGSMSlot = body[3];
            }
        }
    }
}
