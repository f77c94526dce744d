/*
 * Checks the model's DLMS encoders and decoders at the byte level. The round-trip tests serialize
 * a value with its type tag, compare the bytes to a fixed hex string, read them back and compare
 * the fields. The theory tests feed malformed or unsupported input and require the matching
 * exception type. The two Hex helpers convert between the space-separated hex of the test data and
 * byte arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELRENIA.Model;
using VELRENIA.Model.DLMS;
using Xunit;

namespace Grid.Tests.Model
{
    public class DlmsCodecTests
    {
        /// <summary>
        /// Splits on single spaces only, so test strings need exactly one space between bytes; each
        /// piece is parsed as base 16.
        /// </summary>
        static byte[] Hex(string s) => s.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();
        /// <summary>
        /// BitConverter writes 0A-0B, and replacing the dashes gives 0A 0B, the same form the
        /// expected strings use.
        /// </summary>
        static string Hex(byte[] b) => BitConverter.ToString(b).Replace('-', ' ');

        [Fact]
        public void TypedValuesRoundTripInArrayOfStructures()
        {
            var array = new DLMSArray<DLMSEntry>();
            // The casts fix each field's CLR type. Boxed values of different types are never
            // Equal, so the check below also proves each field comes back with its own type.
            array.Items.Add(new DLMSEntry { Fields = new List<object> { (ushort)5, (byte)1, -2, true, (short)-3, 70000u } });
            var bytes = array.SerializeWithType();
            Assert.Equal("01 01 02 06 12 00 05 11 01 05 FF FF FF FE 03 01 10 FF FD 06 00 01 11 70", Hex(bytes));

            var back = new DLMSArray<DLMSEntry>();
            // Deserialize returns the number of bytes it consumed; matching the length shows
            // nothing was left unread.
            Assert.Equal(bytes.Length, back.Deserialize(bytes, 0));
            Assert.Equal(new object[] { (ushort)5, (byte)1, -2, true, (short)-3, 70000u }, back.Items.Single().Fields);
        }

        [Fact]
        public void ScheduleTableWireFormRoundTrips()
        {
            var entry = new ScheduleTableEntry
            {
                Number = 1, Enable = true, ScriptSelector = ScriptSelectorTypes.PowerOffPhaseA,
                SwitchTime = new DateTime(1, 1, 1, 22, 30, 0), ValidityWindow = 1, ExecWeekDays = 0x7F, ExecSpecDays = 0x0102,
            };
            // The begin day set here (65) must come back from BeginDayOfYear after the round trip.
            entry.SetUnyearTimes(65, 90);
            var table = new ScheduleTable();
            table.Items.Add(entry);
            var bytes = table.SerializeWithType();
            Assert.Equal("01 01 02 0A 12 00 01 03 01 09 06 00 00 0A 80 64 FF 12 00 03 09 04 16 1E 00 00 12 00 01 04 01 7F 04 02 01 02 "
                + "09 05 FF FF 03 05 FF 09 05 FF FF 03 1E FF", Hex(bytes));

            var back = new ScheduleTable(bytes).Items.Single();
            Assert.True(entry.Equals(back));
            // ExecSpecDays is also checked on its own, next to the whole-entry Equals.
            Assert.Equal((short)0x0102, back.ExecSpecDays);
            Assert.Equal(65, back.BeginDayOfYear());
        }

        [Fact]
        public void ProfileGenericRoundTripsItsNumbersAndSortMethod()
        {
            var profile = new ProfileGeneric { LogicalName = "1.0.99.1.0.255", CapturePeriond = 1800, SortingMethod = ProfileSortMethod.Lifo,
                SortObject = new CaptureObjectDefinition(8, "0.0.1.0.0.255", 2), EntriesInUse = 3, ProfileEntries = 4800 };
            var bytes = profile.SerializeWithType();

            var back = new ProfileGeneric();
            Assert.Equal(bytes.Length, back.Deserialize(bytes, 0));
            // The expected values are typed like the properties (uint, ushort, the enum), so the
            // boxed comparison holds.
            Assert.Equal(new object[] { 1800u, ProfileSortMethod.Lifo, (ushort)8, 3u, 4800u },
                new object[] { back.CapturePeriond, back.SortingMethod, back.SortObject.CID, back.EntriesInUse, back.ProfileEntries });
        }

        [Fact]
        public void ASundayIsWeekday7()
        {
            // 3 March 2024 is a Sunday, and the expected bytes fix how that day is encoded.
            Assert.Equal("09 0C 07 E8 03 03 07 00 00 00 00 00 00 00", Hex(new OctetDateTime(new DateTime(2024, 3, 3)).SerializeWithType()));
        }

        [Theory]
        [InlineData("array", "02 00")]                       // structure tag where an array is expected
        [InlineData("entry", "02 0B")]                       // schedule entry with 11 fields instead of 10
        [InlineData("entry", "01 0A")]                       // schedule entry under an array tag
        [InlineData("date", "09 04 07 E0 01 01")]            // date with 4 fields instead of 5
        [InlineData("bits", "09 01 00")]                     // octet string where a bit string is expected
        [InlineData("ushort", "11 05")]                      // UInt8 tag read as UInt16
        [InlineData("length", "85 00 00 00 00 01")]          // five length bytes
        [InlineData("length", "82 01")]                      // length bytes cut short
        public void WrongTagOrCountIsRefused(string kind, string hex)
        {
            var b = Hex(hex);
            Action read;
            // Each kind picks the reader that should reject the bytes. The default case, used by
            // "ushort", reads through the stream extension into a ushort.
            switch (kind)
            {
                case "array": read = () => new DLMSArray<DLMSEntry>().Deserialize(b, 0); break;
                case "entry": read = () => new ScheduleTableEntry().Deserialize(b, 0); break;
                case "date": read = () => new OctetDate().Deserialize(b, 0); break;
                case "bits": read = () => new BitString().Deserialize(b, 0); break;
                case "length": read = () => new DLMSLength().Deserialize(b, 0); break;
                default: read = () => { ushort v = 0; new MemoryStream(b).Deserialize(ref v); }; break;
            }
            // Malformed tags, counts or lengths must raise FormatException, not some other
            // exception and not a partial read.
            Assert.Throws<FormatException>(read);
        }

        [Theory]
        [InlineData("01 01 17 00 00 00 00")]                 // float32 element: not readable into an array
        [InlineData("01 01 02 01 17 00 00 00 00")]           // float32 field inside a structure
        public void UnsupportedElementTypeIsRefused(string hex)
        {
            // Well-formed input with a type the decoder does not handle throws
            // InvalidCastException, unlike the malformed cases above.
            Assert.Throws<InvalidCastException>(() => new DLMSArray<DLMSEntry>().Deserialize(Hex(hex), 0));
        }

        [Fact]
        public void LengthOver127UsesLongForm()
        {
            var length = new DLMSLength { Value = 300 };
            // 300 is over 127, so the long form is used: 300 is 0x012C, which needs two length
            // bytes after the 82 lead byte.
            Assert.Equal("82 01 2C", Hex(length.Serialize()));
            // Reading starts at offset 1, past the leading byte. The result 3 counts the lead byte
            // and the two length bytes, not the offset.
            Assert.Equal(3, length.Deserialize(Hex("00 82 01 2C"), 1));
            Assert.Equal(300, length.Value);
        }
    }
}
