/*
 * Checks the wire form of the automatic time setter. SetTime's output is parsed as code-page-1251
 * XML. A GET reply is built from that XML, as four bytes followed by the compressed XML, and is
 * fed back through ReadCommandResult.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Grid.DataMiner;
using Xunit;

namespace Grid.Tests.DataMiner
{
    public class TimeCommandTests
    {
        /// <summary>
        /// The plugin types are found by full name in NetMap's assembly and invoked through
        /// reflection; only public static methods are looked up.
        /// </summary>
        private static object Call(string type, string method, params object[] args)
        {
            var t = typeof(NetMap).Assembly.GetType("Grid.DataMiner.Plugins.AutoTimeSetterPlugin." + type);
            return t.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void SetTimeWireFormIsReadBackFromGzippedReply()
        {
            var time = new DateTime(2024, 3, 5, 14, 30, 15, 987);
            var set = (byte[])Call("TimeCommandSerializer", "SetTime", 7, time, (short)-60, (byte)0x80);

            var xml = Encoding.GetEncoding(1251).GetString(set);
            var root = XDocument.Parse(xml).Root;
            Assert.Equal("DlmsCosemCommand", root.Name.LocalName);
            Assert.Equal("7", (string)root.Attribute("ID"));
            Assert.Equal("2", (string)root.Attribute("Type"));
            var item = root.Element("SET").Element("Item");
            Assert.Equal("0.0.1.0.0.255", (string)item.Attribute("LN"));
            Assert.Equal("Время устройства", (string)item.Attribute("Name"));
            // Traced from the inputs: the year as 07 E8, then month and day, weekday 02, hour 0E,
            // minute 1E, second 0F, 987 ms as 62 (98 hundredths), the offset -60 as big-endian FF
            // C4, and the 0x80 byte last.
            Assert.Equal("09 0C 07 E8 03 05 02 0E 1E 0F 62 FF C4 80", item.Value);
            // Sunday goes on the wire as weekday 7, not as .NET's 0.
            var sunday = (byte[])Call("TimeCommandSerializer", "SetTime", 7, new DateTime(2024, 3, 3), (short)0, (byte)0);
            Assert.Contains(">09 0C 07 E8 03 03 07 ", Encoding.GetEncoding(1251).GetString(sunday));

            // The meter answers a GET with the same item; the reply is 4 bytes and then gzip.
            var reply = Encoding.GetEncoding(1251).GetBytes(xml.Replace("<SET", "<GET").Replace("</SET>", "</GET>"));
            var data = new byte[4].Concat((byte[])Call("CompressionUtilsGzip", "Deflate", reply)).ToArray();
            // The two nulls are out parameters: Invoke writes their results back into this array,
            // which is why args[1] and args[2] are read after the call.
            var args = new object[] { data, null, null };
            var bytes = (byte[])Call("TimeCommandSerializer", "ReadCommandResult", args);

            Assert.Equal(14, bytes.Length);
            Assert.Equal((short)-60, args[1]);
            Assert.Equal((byte)0x80, args[2]);
        }
    }
}
