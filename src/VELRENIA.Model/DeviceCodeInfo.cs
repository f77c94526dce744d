/*
 * Decodes a meter or communicator order code into flat public properties: interfaces, accuracy
 * classes, voltage, currents, relays, slots and protocol. HopeToDevice also deserializes lists of
 * this type from XML. Parse stores the raw code and builds a device name from the first two
 * dash-separated parts. For the four names it knows, it calls ReadMeter or ReadCommunicator.
 * ReadMeter moves one cursor through the string: each Read* step starts where the previous one
 * stopped and returns the index after what it consumed, so the steps only work in their fixed
 * order. A step whose letter is absent sets its flag false and leaves the cursor where it is.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using VELRENIA.Utils;

namespace VELRENIA.Model
{
    [XmlRoot("DeviceCodeInfo")]
    public class DeviceCodeInfo
    {
        /// <summary>
        /// Tolerance used by ReadRatedVoltage to treat the parsed voltage as exactly 57.
        /// </summary>
        private const double Epsilon=0.001;

        #region Поля
        public string DeviceCode { get; set; }

        public bool HasRS485 { get; set; }

        public bool HasRS485Second { get; set; }

        public bool HasPLC { get; set; }

        public bool HasCAN { get; set; }

        public bool HasEthernet { get; set; }

        public bool HasZigBee { get; set; }

        public bool HasRadoInterface { get; set; }

        public bool HasGSM { get; set; }

        public int DeviceType { get; set; }

        public double RatedVoltage { get; set; }
        
        /// <summary>
        /// Joined text such as "0.5 / 1.0", or empty when either part is null. ReadAccuracyClass
        /// always sets both parts to at least an empty string, so an unrecognised class gives " /
        /// ". The property has no setter, so XmlSerializer neither writes nor reads it.
        /// </summary>
        public string AccuracyClass
        {
            get
            {
                if (AccuracyClassP == null || AccuracyClassQ == null)
                {
                    return string.Empty;
                }
                return AccuracyClassP + " / " + AccuracyClassQ;
            }
        }

        public string AccuracyClassP { get; set; }

        public string AccuracyClassQ { get; set; }

        public int AmperageBase { get; set; }

        public int AmperageMax { get; set; }

        public string LinkChannels { get; set; }

        public string Relays { get; set; }

        public int RelayCount { get; set; }

        public bool ImpulsInput { get; set; }

        public int TSCount { get; set; }

        public bool NeutralCurrentControl { get; set; }

        public bool EquipmentPlacement { get; set; }

        public bool SlotZigBee { get; set; }

        public bool SlotRadio { get; set; }

        public bool SlotGSM { get; set; }

        public string ExchangeProtocol { get; set; }

        public string HopeCode { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// Shared sentinel that HopeToDevice.GetDeviceInfo returns when no record is found; every
        /// property holds its type's default.
        /// </summary>
        public static readonly DeviceCodeInfo Default = new DeviceCodeInfo();

        #endregion

        /// <summary>
        /// Compares references with Default, so only that exact instance counts; a separately
        /// constructed empty DeviceCodeInfo returns false.
        /// </summary>
        public bool IsDefault()
        {
            return this==Default;
        }

        /// <summary>
        /// Returns false only for a blank code or a code without a dash. Any other code returns
        /// true, even when the device name is not recognised; then only HopeCode, DeviceCode and
        /// DeviceName change. Exceptions thrown by the readers, such as indexing past the end of a
        /// short code, are not caught here.
        /// </summary>
        public bool Parse(string hopeCode, string deviceCode)
        {
            if (string.IsNullOrWhiteSpace(deviceCode))
            {
                return false;
            }
            // These are assigned before the dash check, so a false result for a dash-less code
            // still overwrites both properties.
            HopeCode = hopeCode;
            DeviceCode = deviceCode;
            var splitDevCodeTokens = deviceCode.Split('-');
            if (splitDevCodeTokens.Length<2)
            {
                return false;
            }
            // Keeps the first token and the part of the second token before its dot:
            // "AB-05.10-230" gives "AB-05". The readers later index the code from fixed positions
            // that depend on the length of this name plus its dot.
            DeviceName = string.Format("{0}-{1}", splitDevCodeTokens[0], splitDevCodeTokens[1].Split('.')[0]);

            switch (DeviceName)
            {
                case "МИР С-04":
                    DeviceType = Consts.VALNEVIA_S_04ID;
                    ReadMeter();
                    break;
                case "МИР С-05":
                    DeviceType = Consts.VALNEVIA_S_05ID;
                    ReadMeter();
                    break;
                case "МИР С-07":
                    DeviceType = Consts.VALNEVIA_S_07ID;
                    ReadMeter();
                    break;
                case "МК-01":
                    DeviceType = Consts.VALNEVIA_MK_01ID;
                    ReadCommunicator();
                    break;
                // An unknown name leaves DeviceType and every feature property as they were.
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Задача: по коду счетчика получить его характеристики
        /// Решение: посимвольное чтение кода и соотнесение с таблицей характеристик
        /// </summary>
        private void ReadMeter()
        {
            // Each meter name matched in Parse is eight characters long, so with its dot the
            // accuracy digits start at index 9.
            var i = 9;
            i = ReadAccuracyClass(i);
            i = ReadRatedVoltage(i);
            i = ReadAmperage(i);
            i = ReadLinks(i);
            i = ReadAdditionalMeterParameters(i);
            i = ReadAdditionalParameters(i);
            // Example with a code tail of "10-230-5(80)-RE-K-P": the result is class 1.0/1.0, 230
            // V, currents 5 and 80, links "RS485, Ethernet", a power relay, and protocol letter
            // 'P'. The body block is absent, so no separator is skipped for it.
            ReadExchangeProtocol(i);
    }

        /// <summary>
        /// Communicator codes are read by letter presence, not by position. Each of G, E, R, P, Z
        /// found anywhere from index 6 on sets its flag. Names are joined in that fixed order, e.g.
        /// "GSM, RS485". Index 6 is just past the five-character communicator name and its dot.
        /// </summary>
        private void ReadCommunicator()
        {
            StringBuilder linkNames = new StringBuilder();
            if ((HasGSM = FindCommunicatorLink(6, 'G')))
            {
                linkNames.Append("GSM, ");
            }
            if ((HasEthernet = FindCommunicatorLink(6, 'E')))
            {
                linkNames.Append("Ethernet, ");
            }
            if ((HasRS485 = FindCommunicatorLink(6, 'R')))
            {
                linkNames.Append("RS485, ");
            }
            if ((HasPLC = FindCommunicatorLink(6, 'P')))
            {
                linkNames.Append("PLC, ");
            }
            if ((HasZigBee = FindCommunicatorLink(6, 'Z')))
            {
                linkNames.Append("ZigBee, ");
            }
            // Drops the trailing ", "; when no letter was found, LinkChannels ends up as an empty
            // string.
            if (linkNames.Length>2)
            {
                linkNames.Remove(linkNames.Length - 2, 2);
                LinkChannels = linkNames.ToString();
            }
            LinkChannels = linkNames.ToString();
        }

        /// <summary>
        /// Linear search from iStart to the end of the code; a start at or past the end returns
        /// false.
        /// </summary>
        private bool FindCommunicatorLink(int iStart, char symbol)
        {
            for (int j = iStart; j < DeviceCode.Length; j++)
            {
                if (DeviceCode[j]==symbol)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a decimal number from consecutive ASCII digits: "230" gives 2, then 23, then 230.
        /// It leaves from on the first non-digit. With no digit at from, it returns 0 and leaves
        /// from unchanged. Digits that run to the end of the code make the loop index past the end
        /// and throw.
        /// </summary>
        private int ReadNumFromDeviceCode(ref int from)
        {
            var accum = 0;
            while (DeviceCode[@from]>='0' && DeviceCode[from]<='9')
            {
                accum = accum*10 + DeviceCode[from] - '0';
                from++;
            }
            return accum;
        }
        /// <summary>
        /// Followed by '-', the values 2, 5 and 10 map to 0.2/0.2, 0.5/1.0 and 1.0/1.0; a leading
        /// zero is fine, so "05-" reads 5. The two letter forms are "5S" (0.5S/1.0) and "1A" (1.0
        /// with unnormalised Q, S, I, U, cos φ, f). Any other combination leaves both classes
        /// empty.
        /// </summary>
        private int ReadAccuracyClass(int i)
        {
            var accuracyClass = ReadNumFromDeviceCode(ref i);
            AccuracyClassP = string.Empty;
            AccuracyClassQ = string.Empty;

            if (DeviceCode[i]=='-')
            {
                switch (accuracyClass)
                {
                    case 2:
                        AccuracyClassP = "0.2";
                        AccuracyClassQ = "0.2";
                        break;
                    case 5:
                        AccuracyClassP = "0.5";
                        AccuracyClassQ = "1.0";
                        break;
                    case 10:
                        AccuracyClassP = "1.0";
                        AccuracyClassQ = "1.0";
                        break;
                }
                // With i on the dash, returns the index just after it.
                return i + 1;
            }
            else if (DeviceCode[i]=='S'&&accuracyClass==5) 
            {
                AccuracyClassP = "0.5S";
                AccuracyClassQ = "1.0";
            }
            else if (DeviceCode[i]=='A'&&accuracyClass==1)
            {
                AccuracyClassP = "1.0";
                AccuracyClassQ = "С ненормированными погрешностями измерения Q, S, I, U, cos φ, f";
            }
            // Skips the suffix letter and the separator after it, as in "05S-"; an unmatched
            // letter is skipped the same way.
            return i + 2;

        }

        /// <summary>
        /// Reads the integer voltage and moves past its separator. The value 57 is stored as 57.7;
        /// any other value keeps its integer value.
        /// </summary>
        private int ReadRatedVoltage(int i)
        {
            RatedVoltage = ReadNumFromDeviceCode(ref i);
            if (Math.Abs(RatedVoltage - 57) < Epsilon)
            {
                RatedVoltage = 57.7;
            }
            return i+1;
        }

        /// <summary>
        /// Reads the "base(max)" pair. For "5(80)-" it reads 5 with i on '(' and steps over it,
        /// then reads 80 with i on ')', and returns the index after ")-".
        /// </summary>
        private int ReadAmperage(int i)
        {
            AmperageBase = ReadNumFromDeviceCode(ref i);
            i=i+1;
            AmperageMax = ReadNumFromDeviceCode(ref i);
            return i+2;
        }

        /// <summary>
        /// Each interface letter is optional but must follow the fixed order R, R, P, C, E, F, Z,
        /// G. Every probe only looks at the current index, so a letter out of order is not seen.
        /// Each probe overwrites hasLink, so the flag is copied right after its own call.
        /// </summary>
        private int ReadLinks(int i)
        {
            LinkChannels = string.Empty;
            var linkNames = new StringBuilder();
            var hasLink = false;

            linkNames.Append(ReadLink('R', "RS485", ref hasLink, ref i));
            HasRS485 = hasLink;

            // The second R probe means "RR" sets both HasRS485 and HasRS485Second, while a single
            // "R" sets only the first.
            linkNames.Append(ReadLink('R', "RS485", ref hasLink, ref i));
            HasRS485Second = hasLink;

            // P, F, Z and G may carry a '1' suffix: "P1" gives "PLC модификация 1" and consumes
            // both characters.
            linkNames.Append(ReadLinkWithMod('P', "PLC", ref hasLink, ref i));
            HasPLC = hasLink;

            linkNames.Append(ReadLink('C', "CAN", ref hasLink, ref i));
            HasCAN = hasLink;

            linkNames.Append(ReadLink('E', "Ethernet", ref hasLink, ref i));
            HasEthernet = hasLink;

            linkNames.Append(ReadLinkWithMod('F', "радиоинтерфейс", ref hasLink, ref i));
            HasRadoInterface = hasLink;

            linkNames.Append(ReadLinkWithMod('Z', "ZigBee", ref hasLink, ref i));
            HasZigBee = hasLink;

            linkNames.Append(ReadLinkWithMod('G', "GSM", ref hasLink, ref i));
            HasGSM = hasLink;

            // An empty builder means no interface letter was present. The separator after this
            // block is skipped only when the block exists.
            if (linkNames.Length <= 2)
            {
                return i;
            }
            linkNames.Remove(linkNames.Length - 2, 2);
            LinkChannels = linkNames.ToString();
            i++;
            return i;
        }

        /// <summary>
        /// Optional block in the order K, S with optional 1 or 3, I, T with a digit, N. K adds a
        /// power relay and sets RelayCount to 4 or 1 by DeviceType; the third meter type keeps its
        /// count.
        /// </summary>
        private int ReadAdditionalMeterParameters(int i)
        {
            var blockExist = false;
            Relays = string.Empty;
            if (DeviceCode[i]=='K')
            {
                blockExist = true;
                i++;
                Relays = "Силовое реле";
                if (DeviceType==Consts.VALNEVIA_S_04ID)
                {
                    RelayCount = 4;
                }
                else if (DeviceType==Consts.VALNEVIA_S_05ID)
                {
                    RelayCount = 1;   
                }
            }

            // S adds an auxiliary relay. A following '1' or '3' sets RelayCount to 1 or 4,
            // replacing any count set by K; without a digit the count is unchanged.
            if (DeviceCode[i]=='S')
            {
                blockExist = true;
                i++;
                if (Relays != string.Empty)
                {
                    Relays += ", ";
                }
                Relays += "Дополнительное реле";
                if (DeviceCode[i] == '1')
                {
                    i++;
                    RelayCount = 1;
                }
                else if (DeviceCode[i] == '3')
                {
                    i++;
                    RelayCount = 4;
                }
            }
            var parameter = false;
            // ReadDeviceCodeBoolParameter resets parameter to false before each probe, so one
            // variable serves every letter.
            ReadDeviceCodeBoolParameter(ref parameter, 'I', ref i, ref blockExist);
            ImpulsInput = parameter;

            ReadDeviceCodeBoolParameter(ref parameter, 'T', ref i, ref blockExist);
            if (parameter)
            {
                // The character after 'T' gives TSCount through char.GetNumericValue: "T2" gives
                // 2, and a non-digit gives -1.
                TSCount = (int)char.GetNumericValue((DeviceCode[i++]));
            }
            ReadDeviceCodeBoolParameter(ref parameter, 'N', ref i, ref blockExist);
            NeutralCurrentControl = parameter;

            //Если существовал хотя бы один блок "Доп. параметры счетчика" то пропускаем символ-разделитель
            if (blockExist)
            {
                // Skips the separator only when at least one letter of this block was consumed.
                i++;
            }
            
            return i;
        }

        /// <summary>
        /// Body-options block: E, then Z, F, Z, G, Z. Z is probed at three positions, so a ZigBee
        /// slot is recognised before F, between F and G, or after G. The first Z probe assigns
        /// SlotZigBee and the later two OR into it. Example: "EFZG" sets EquipmentPlacement,
        /// SlotRadio, SlotZigBee and SlotGSM.
        /// </summary>
        private int ReadAdditionalParameters(int i)
        {
            var blockExist = false;
            var parameter = false;
            //Размещение оборудования
            ReadDeviceCodeBoolParameter(ref parameter, 'E', ref i, ref blockExist);
            EquipmentPlacement = parameter;
            //Наличие слотов для установки модулей (ZigBee, радиоинтерфейса и GSM)
            ReadDeviceCodeBoolParameter(ref parameter, 'Z', ref i, ref blockExist);
            SlotZigBee = parameter;
            ReadDeviceCodeBoolParameter(ref parameter, 'F', ref i, ref blockExist);
            SlotRadio = parameter;
            ReadDeviceCodeBoolParameter(ref parameter, 'Z', ref i, ref blockExist);
            SlotZigBee |= parameter;
            ReadDeviceCodeBoolParameter(ref parameter, 'G', ref i, ref blockExist);
            SlotGSM = parameter;
            ReadDeviceCodeBoolParameter(ref parameter, 'Z', ref i, ref blockExist);
            SlotZigBee |= parameter;

            if (blockExist)
            {
                i++;
            }
            return i;
        }

        /// <summary>
        /// After a well-formed code, the cursor sits on the final character, which selects the
        /// protocol text.
        /// </summary>
        private void ReadExchangeProtocol(int i)
        {
            switch (DeviceCode[i])
            {
                case 'P':
                    {
                        ExchangeProtocol = "протокол счетчиков НПО “Гамма” на основе протокола DLMS";
                        return;
                    }
                case 'D':
                    {
                        ExchangeProtocol = "DLMS/COSEM";
                        return;
                    }
                case 'M':
                    {
                        ExchangeProtocol = "Modbus";
                        return;
                    }
                case 'I':
                    {
                        ExchangeProtocol = "МЭК";
                        return;
                    }
                // Any unlisted character stores the invalid-format text instead of leaving
                // ExchangeProtocol unchanged.
                default:
                    {
                        ExchangeProtocol = "Неверный формат";
                        return;
                    }
            }
        }

        #region Служебные методы

        /// <summary>
        /// Works like ReadLink, but after a matching letter it also consumes an immediate '1' and
        /// marks the name as modification 1. hasLink is reset first on every call.
        /// </summary>
        private string ReadLinkWithMod(char checkSymbol, string linkName, ref bool hasLink, ref int i)
        {
            hasLink = false;
            if (DeviceCode[i]!=checkSymbol)
            {
                return string.Empty;
            }
            i++;
            hasLink = true;

            if (DeviceCode[i]!='1')
            {
                return linkName + ", ";
            }
            i++;
            return linkName + " модификация 1, ";
        }
        private string ReadLink(char checkSymbol, string linkName, ref bool hasLink, ref int i)
        {
            hasLink = false;
            if (DeviceCode[i] != checkSymbol)
            {
                return string.Empty;
            }
            i++;
            hasLink = true;
            return linkName + ", ";
        }
        /// <summary>
        /// Consumes checkSymbol when it is at i, setting parameter and blockExist. blockExist is
        /// only ever set to true here, so it accumulates across all probes of a block.
        /// </summary>
        private void ReadDeviceCodeBoolParameter(ref bool parameter, char checkSymbol, ref int i, ref bool blockExist)
        {
            parameter = false;
            if (DeviceCode[i]!=checkSymbol)
            {
                return;
            }
            blockExist = true;
            i++;
            parameter = true;
        }
        #endregion
    }
}
