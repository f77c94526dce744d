/*
 * Builds and parses the XML documents used to read and set a device clock. GetTime and SetTime
 * create a DlmsCosemCommand root (Type 1 or 2) that holds a GET or SET element with one Item,
 * whose fixed attributes come from SetObis. SetTime also puts the encoded time into the Item text
 * as space-separated hex bytes. ReadCommandResult drops the first four bytes of a reply, gunzips
 * the rest, parses it with Read and decodes the first item's hex value with Deserialize to get the
 * clock deviation and status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.XPath;
using System.Globalization;
using System.Xml.Serialization;

namespace Grid.DataMiner.Plugins.AutoTimeSetterPlugin {
    internal class TimeCommandSerializer {
        private const string CommandIdAttr = "ID";
        private const string CommandTypeAttr = "Type";
        private const string ItemCIDAttr = "CID";
        private const string ItemLNAttr = "LN";
        private const string ItemAttAttr = "Att";
        private const string ItemNameAttr = "Name";

        private const string ItemTimestampAttr = "TimeStamp";
        private const string ItemValueDataTypeAttr = "DataType";
        private const string ItemErrMsgAttr = "ErrMsg";
        private const string ItemErrCodeAttr = "ErrCode";

        private const string DlmsCosemCommandNode = "DlmsCosemCommand";

        private const string DlmsCosemGetCommandNode = "/DlmsCosemCommand/GET";
        private const string DlmsCosemItemNode = "Item";

        private const string XmlCodePage = "WINDOWS-1251";

        public static byte[] SetTime(int id, DateTime time, short offset, byte clockStatus) {
            CreateDocument(id, 2, out XmlDocument xmlDocSet, out XmlElement root);

            XmlElement setCommand = xmlDocSet.CreateElement("SET");
            // Timestamps use the invariant culture, so the text does not depend on the machine's
            // locale and matches the invariant parse in ExtractParameterGetResult.
            var ts = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            setCommand.SetAttribute(ItemTimestampAttr, ts);


            XmlElement item = xmlDocSet.CreateElement(DlmsCosemItemNode);
            SetObis(item);

            item.SetAttribute(ItemTimestampAttr, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            // BitConverter.ToString gives dash-separated uppercase hex, so bytes 0x09 0x0C become
            // "09-0C". The Replace turns that into "09 0C", the form that ReadCommandResult splits
            // on spaces.
            string timeString = BitConverter.ToString(SerializeDateTime(time, offset, clockStatus)).Replace("-", " ");
            item.InnerText = timeString;

            setCommand.AppendChild(item);

            return FinishDocument(root, setCommand, xmlDocSet);
        }


        public static byte[] GetTime(int id) {
            // Unlike SetTime, the GET item has no text; only the identifying attributes are sent.
            CreateDocument(id, 1, out XmlDocument xmlDoc, out XmlElement root);
            XmlElement getCommand = xmlDoc.CreateElement("GET");

            var ts = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            getCommand.SetAttribute(ItemTimestampAttr, ts);

            XmlElement item = xmlDoc.CreateElement(DlmsCosemItemNode);
            SetObis(item);

            getCommand.AppendChild(item);

            return FinishDocument(root, getCommand, xmlDoc);
        }

        public static byte[] ReadCommandResult(byte[] result, out short deviation, out byte clockStatus) {
            // The first four bytes of the reply are dropped; only the rest is decompressed.
            byte[] data = result
                .Skip(4)
                .ToArray();

            var parameterResults = Read(CompressionUtilsGzip.Inflate(data));
            // Read is a lazy iterator, so parsing and its NotImplementedException happen here.
            // First throws InvalidOperationException when no item with a parsable timestamp was
            // found.
            var firstResult = parameterResults.First();

            // Turns the hex text back into bytes, so "09 0C" becomes 0x09, 0x0C. Convert.ToByte
            // throws FormatException on a token that is not hex.
            byte[] res = firstResult.Value
                .Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((b) => Convert.ToByte(b.Trim(), 16))
                .ToArray();

            Deserialize(res, 0, out deviation, out clockStatus);

            // The whole decoded structure is returned; only the deviation and the status are
            // parsed out of it.
            return res;
        }

        #region utils
        private static IEnumerable<ParameterGetSetResult> Read(byte[] xmlData) {
            // DTD processing is ignored and no resolver is set, so no external entities are
            // fetched while parsing.
            var readerSettings = new XmlReaderSettings {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };
            var xmlDoc = new XPathDocument(XmlReader.Create(new MemoryStream(xmlData), readerSettings));

            XPathNavigator xmlNav = xmlDoc.CreateNavigator();
            var errorMessages = new List<string>();

            // If the root is not exactly one DlmsCosemCommand, or the root carries ErrMsg,
            // enumeration ends with NotImplementedException.
            if (CheckCommandAttributes(xmlNav, ref errorMessages) == false) {
                throw new NotImplementedException("Эта ветка разбора результата не реализована");
            }
            else {
                string requestType = DlmsCosemGetCommandNode;

                // Only the first GET element under the root is read; a document without one yields
                // nothing.
                XPathNodeIterator iter = xmlNav.Select(requestType);
                if (iter.Count != 0) {
                    iter.MoveNext();
                    XPathNavigator vNode = iter.Current;

                    XPathNodeIterator inner = vNode.Select(DlmsCosemItemNode);

                    while (inner.MoveNext()) {
                        ParameterGetSetResult element = ExtractParameterGetResult(inner.Current);
                        // Items whose TimeStamp did not parse keep DateTime.MinValue and are
                        // skipped. Error items carry the current time and pass through.
                        if (element.Timestamp == DateTime.MinValue) {
                            continue;
                        }
                        yield return element;
                    }
                }
            }
        }

        /// <returns>Команда без ошибок</returns>
        private static bool CheckCommandAttributes(XPathNavigator xmlNav, ref List<string> errors) {
            XPathNodeIterator iter = xmlNav.Select(string.Format("/{0}", DlmsCosemCommandNode));
            if (iter.Count != 1) {
                return false;
            }

            iter.MoveNext();
            XPathNavigator vNode = iter.Current;

            int item__ErrCode = ExtractErrorCode(vNode);
            string item__ErrMsg = vNode.GetAttribute(ItemErrMsgAttr, string.Empty);

            if (string.IsNullOrEmpty(item__ErrMsg) == false) {
                errors.Add(item__ErrMsg);
                return false;
            }

            return true;
        }
        private static int ExtractErrorCode(XPathNavigator item) {
            string item__ErrCode = item.GetAttribute(ItemErrCodeAttr, string.Empty);
            // A missing or empty ErrCode counts as 0; a non-numeric one makes int.Parse throw
            // FormatException.
            return string.IsNullOrEmpty(item__ErrCode) == false ? int.Parse(item__ErrCode) : 0;
        }

        private static ParameterGetSetResult ExtractParameterGetResult(XPathNavigator item) {
            string item__CID = item.GetAttribute(ItemCIDAttr, string.Empty);
            int item__ErrCode = ExtractErrorCode(item);

            string item__ErrMsg = item.GetAttribute(ItemErrMsgAttr, string.Empty);
            // With no ErrMsg the item counts as a success: its text becomes Value and its CID
            // becomes the address.
            if (string.IsNullOrEmpty(item__ErrMsg)) {
                string item__TimeStamp = item.GetAttribute(ItemTimestampAttr, string.Empty);

                // The return value is ignored. On failure ts stays DateTime.MinValue, which Read
                // then filters out.
                DateTime.TryParse(item__TimeStamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime ts);
                return new ParameterGetSetResult(item.Value, item__CID, ts);
            }
            else {
                return new ParameterGetSetResult(item__CID, item__ErrCode, item__ErrMsg);
            }
        }


        /// <summary>
        /// Writes the same fixed attributes on both GET and SET items, so both requests name the
        /// same object.
        /// </summary>
        private static void SetObis(XmlElement command) {
            var obis = "8";
            command.SetAttribute(ItemCIDAttr, obis);
            command.SetAttribute(ItemLNAttr, "0.0.1.0.0.255");
            command.SetAttribute(ItemAttAttr, "2");
            command.SetAttribute(ItemNameAttr, "Время устройства");
            var dataType = "9";
            command.SetAttribute(ItemValueDataTypeAttr, dataType);
        }

        private static void CreateDocument(int id, int commandType, out XmlDocument output, out XmlElement root) {
            output = new XmlDocument();

            XmlDeclaration xmldecl;
            // XmlDocument.Save in FinishDocument writes the bytes in the encoding named by this
            // declaration.
            xmldecl = output.CreateXmlDeclaration("1.0", XmlCodePage, null);
            output.AppendChild(xmldecl);

            // The root is only created here. FinishDocument appends it after the command element,
            // which keeps the declaration as the first node.
            root = output.CreateElement(DlmsCosemCommandNode);
            root.SetAttribute(CommandIdAttr, id.ToString());
            root.SetAttribute(CommandTypeAttr, commandType.ToString());
        }

        private static byte[] FinishDocument(XmlElement root, XmlElement cmdinf, XmlDocument output) {
            root.AppendChild(cmdinf);
            output.AppendChild(root);

            var mstr = new MemoryStream();
            output.Save(mstr);
            return mstr.ToArray();
        }

        /// <summary>
        /// Produces 14 bytes in this order: the type byte 0x09 and the count byte 0x0c, then a
        /// big-endian year, then one byte each for month, day, weekday, hour, minute, second and
        /// hundredths, then a big-endian two-byte offset and the status byte. The components are
        /// taken as stored in value, with no time-zone conversion.
        /// </summary>
        private static byte[] SerializeDateTime(DateTime value, short offset, byte clockStatus) {
            ushort year = (ushort)value.Year;
            byte month = (byte)value.Month;
            byte day = (byte)value.Day;
            // DayOfWeek gives Sunday as 0, so Sunday is written as 7.
            byte wday = value.DayOfWeek == DayOfWeek.Sunday ? (byte)7 : (byte)value.DayOfWeek;
            byte hours = (byte)value.Hour;
            byte minutes = (byte)value.Minute;
            byte seconds = (byte)value.Second;
            // Hundredths are truncated, so 567 ms gives 56.
            byte hundredth = (byte)(value.Millisecond / 10);

            MemoryStream stream = new MemoryStream();

            // тип данных
            stream.WriteByte(0x09);
            // кол-во элементов структуры
            stream.WriteByte(0x0c);

            Append(stream, Serialize(year));
            Append(stream, Serialize(month));
            Append(stream, Serialize(day));
            Append(stream, Serialize(wday));
            Append(stream, Serialize(hours));
            Append(stream, Serialize(minutes));
            Append(stream, Serialize(seconds));
            Append(stream, Serialize(hundredth));
            // A signed offset is written in two's complement, so -180 becomes FF 4C.
            Append(stream, Serialize(offset));
            Append(stream, Serialize(clockStatus));

            return stream.ToArray();
        }


        /// <summary>
        /// Checks the two header bytes, then reads the fields in the order SerializeDateTime writes
        /// them. Only the deviation and status leave the method; the date fields are read just to
        /// advance the stream. Returns the number of bytes consumed, 14 for a full structure
        /// starting at offset.
        /// </summary>
        private static long Deserialize(byte[] buffer, long offset, out short deviation, out byte clockStatus) {
            MemoryStream stream = new MemoryStream(buffer);
            // A new MemoryStream starts at position 0, so seeking from Current places it at
            // offset.
            stream.Seek(offset, SeekOrigin.Current);

            byte typeDescr = (byte)stream.ReadByte();
            if (typeDescr != 0x09) throw new FormatException("Тип данных не равен структуре");
            byte elemCount = (byte)stream.ReadByte();
            if (elemCount != 0x0c) throw new FormatException("Количество элементов структуры не равно 12");
            if (buffer.Length - offset < 12) throw new FormatException("Неверный реальный размер структуры");

            ushort year = 0; Read(stream, ref year);
            // ReadByte returns -1 past the end. Math.Max turns that, and a zero, into 1, while the
            // unclamped byte fields below would become 0xFF.
            byte month = (byte)Math.Max(stream.ReadByte(), 1);
            byte day = (byte)Math.Max(stream.ReadByte(), 1);
            byte wday = (byte)Math.Max(stream.ReadByte(), 1);
            byte hours = (byte)stream.ReadByte();
            byte minutes = (byte)stream.ReadByte();
            byte seconds = (byte)stream.ReadByte();
            byte hundredth = (byte)stream.ReadByte();

            short dev = 0; Read(stream, ref dev);
            deviation = dev;

            clockStatus = (byte)stream.ReadByte();




            return stream.Position - offset;
        }

        #region memory

        private static byte[] Serialize(byte item) {
            return new byte[] { item };
        }
        private static byte[] Serialize(short item) {
            // Reverses BitConverter's output, which on a little-endian machine gives big-endian
            // order, so 60 becomes 00 3C.
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }
        private static byte[] Serialize(ushort item) {
            return BitConverter.GetBytes(item).Reverse().ToArray();
        }

        private static void Append(MemoryStream stream, byte[] values) {
            stream.Write(values, 0, values.Length);
        }


        private static void Read(MemoryStream stream, ref short value) {
            byte[] source = new byte[2];
            // The two bytes are reversed back from big-endian before conversion. If fewer than two
            // bytes remain, the missing ones stay zero.
            stream.Read(source, 0, 2);
            source = source.Reverse().ToArray();
            value = BitConverter.ToInt16(source, 0);
        }

        private static void Read(MemoryStream stream, ref ushort value) {
            byte[] source = new byte[2];
            stream.Read(source, 0, 2);
            source = source.Reverse().ToArray();
            value = BitConverter.ToUInt16(source, 0);
        }

        #endregion

        #endregion
    }
}
