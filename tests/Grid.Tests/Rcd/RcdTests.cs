/*
 * Checks the byte frames that OptoportDisplayProtocol builds and parses, and the conversion
 * between typed serial numbers and the display and meter network addresses. Frames are compared as
 * hex text through Hex, and answers are built from hex text through Bytes, so every expected frame
 * reads as a plain string.
 */
using System;
using System.Linq;
using RCD.Model;
using VELRENIA.RCD.Model;
using VELRENIA.RCD.Model.NetworkAddressConvertion;
using VELRENIA.RCD.ViewModel;
using Xunit;

namespace Grid.Tests.Rcd
{
    public class RcdTests
    {
        /// <summary>
        /// BitConverter.ToString writes upper-case pairs joined by dashes; swapping the dashes for
        /// spaces gives the form used in the expected strings.
        /// </summary>
        static string Hex(byte[] b) => BitConverter.ToString(b).Replace('-', ' ');
        /// <summary>
        /// Expects hex pairs separated by single spaces; Convert.ToByte throws on any other token.
        /// </summary>
        static byte[] Bytes(string h) => h.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();

        [Fact]
        public void Frames_MatchTheDisplayProtocol()
        {
            var p = new OptoportDisplayProtocol();
            // Every frame here starts with CA, then a two-byte length high byte first, counting
            // the bytes up to the last one. The last byte is the low byte of the sum of every byte
            // after CA: 04+10+02+00+61 = 0x77.
            Assert.Equal("CA 00 04 10 02 00 61 77", Hex(p.ReadConfigQuery(ConfigParameter.DisplayAddress, false)));
            Assert.Equal("CA 00 04 10 02 01 21 38", Hex(p.ReadConfigQuery(ConfigParameter.UpdatePeriod, false, MemoryPlace.Fram)));
            // 60000 is 0x0000EA60, and BitConverter writes it little-endian as 60 EA 00 00. The
            // length 07 counts 10 03 22 and those four data bytes.
            Assert.Equal("CA 00 07 10 03 22 60 EA 00 00 86", Hex(p.WriteConfig(ConfigParameter.SleepTimeout, BitConverter.GetBytes(60000), false)));
            Assert.Equal("CA 00 02 10 04 16", Hex(p.SaveConfig(false)));
            Assert.Equal("CA 00 02 10 09 1B", Hex(p.ReadSoftwareVersionQuery()));
            Assert.Equal("CA 00 02 10 07 19", Hex(p.ReadRSSIQuery()));
            Assert.Equal("CA 00 02 10 0A 1C", Hex(p.Restart()));
            // With true as the flag, the frames use 05 after 10 and carry FF FF FF FF before the
            // request. The checksum still sums every byte after CA: 0x49F has low byte 9F.
            Assert.Equal("CA 00 0C 10 05 FF FF FF FF 01 00 00 20 00 61 9F", Hex(p.ReadConfigQuery(ConfigParameter.DisplayAddress, true)));
            Assert.Equal("CA 00 0F 10 05 FF FF FF FF 02 00 00 21 62 01 02 03 04 AF", Hex(p.WriteConfig(ConfigParameter.MeterAddress_01, new byte[] { 1, 2, 3, 4 }, true)));
            Assert.Equal("CA 00 0A 10 05 FF FF FF FF 03 00 00 22 40", Hex(p.SaveConfig(true)));
        }

        [Fact]
        public void WriteFrame_LongData_CarriesHighLengthByte()
        {
            var frame = new OptoportDisplayProtocol().WriteConfig(ConfigParameter.DisplayAddress, new byte[300], false);
            // 300 data bytes plus the three bytes 10 03 and the parameter make 303, which is
            // 0x012F, so the high length byte is 01.
            Assert.Equal("CA 01 2F", Hex(frame.Take(3).ToArray()));
        }

        [Fact]
        public void Answers_AreParsed()
        {
            var p = new OptoportDisplayProtocol();
            var period = Bytes("CA 00 09 10 02 01 21 00 C0 27 09 00 2D");
            Assert.True(p.IsAnswerOk(period));
            // Only the checksum byte differs, and 2E no longer equals the low byte of the sum,
            // 0x12D, so the answer is rejected.
            Assert.False(p.IsAnswerOk(Bytes("CA 00 09 10 02 01 21 00 C0 27 09 00 2E")));
            Assert.True(p.IsAnswerOk(Bytes("00 CA 00 09 10 02 01 21 00 C0 27 09 00 2D")));   // line noise before the start byte
            // The four bytes before the checksum, C0 27 09 00, read little-endian as 0x000927C0,
            // which is 600000.
            Assert.Equal(600000, p.GetParamValue(period));
            Assert.True(p.CheckParamValue(period, 600000));
            Assert.False(p.CheckParamValue(period, 60000));
            // The version byte 0x17 is 23 and comes out as "2.3".
            Assert.Equal("2.3", p.GetSoftwareVersion(Bytes("CA 00 03 10 09 17 33")));
            // 0xC4 read as a signed byte is -60.
            Assert.Equal(-60, p.GetRSSI(Bytes("CA 00 03 10 07 C4 DE")));
        }

        // Write builds both addresses from the typed serial; read decodes the display address back.
        [Theory]
        [InlineData("______15030042", "27 36 A8 00", "07 36 A8 00", AlgorithmVersion.Since2013)]
        [InlineData("______19100005", "27 8E D5 95", "07 8E D5 95", AlgorithmVersion.Since2018)]
        public void DisplayAddress_RoundTrips(string serial, string display, string meter, AlgorithmVersion ver)
        {
            var w = new DisplayAddressViewModel { ViewAddress = serial, CounterType = CounterType.ctS07, DisplayType = DisplayType.dtA };
            Assert.Equal(display, Hex(w.DisplayNetworkAddress.ToByteArray()));
            Assert.Equal(meter, Hex(w.CounterNetworkAddress.ToByteArray()));

            // The raw display address is the four expected bytes read little-endian.
            // AnalyseAlgorithmVersion on that number must find the same version that the serial
            // implies.
            var raw = BitConverter.ToUInt32(Bytes(display), 0);
            Assert.Equal(ver, NetworkAddressBuilder.AnalyseAlgorithmVersion(raw));
            var r = new DisplayAddressViewModel();
            // SetCounterAddress needs the version to decode, and must restore the serial together
            // with the counter and display types.
            r.SetCounterAddress(raw, ver);
            Assert.Equal((serial, CounterType.ctS07, DisplayType.dtA), (r.ViewAddress, r.CounterType, r.DisplayType));
        }

        [Theory]
        [InlineData("______15030042", AlgorithmVersion.Since2013)]
        [InlineData("______19530005", AlgorithmVersion.Since2018)]
        [InlineData("______1503004", AlgorithmVersion.None)]
        [InlineData("______15130042", AlgorithmVersion.None)]
        [InlineData("______19540005", AlgorithmVersion.None)]
        [InlineData("______19100000", AlgorithmVersion.None)]
        [InlineData("______12010001", AlgorithmVersion.None)]
        public void Serial_IsCheckedAndItsVersionFound(string serial, AlgorithmVersion ver)
        {
            // The string overload gives a version only for serials that one of the two
            // CheckSerialNumber versions accepts; the seven-digit serial is among those rejected.
            Assert.Equal(ver, NetworkAddressBuilder.AnalyseAlgorithmVersion(serial));
            Assert.Equal(ver != AlgorithmVersion.None, NetworkAddressBuilder.CheckSerialNumber(AlgorithmVersion.Since2013, serial) || NetworkAddressBuilder.CheckSerialNumber(AlgorithmVersion.Since2018, serial));
        }
    }
}
