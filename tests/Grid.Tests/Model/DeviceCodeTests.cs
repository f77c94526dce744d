/*
 * Checks how a meter device code string is decoded, and how device info is looked up by serial
 * number from an XML list loaded into the static HopeToDevice. The lookup test writes a temporary
 * XML file, calls Init on it and queries serials. It then reloads a broken file and queries again.
 * The decoding test parses the same code through both DeviceFeatures and DeviceCodeInfo. A theory
 * checks that malformed codes give null.
 */
using System.IO;
using VELRENIA.Model;
using Xunit;

namespace Grid.Tests.Model
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, which keeps other tests in this
    /// collection from calling Init on the shared static table while these asserts run.
    /// </summary>
    [Collection("HopeToDevice")]
    public class DeviceCodeTests
    {
        /// <summary>
        /// The XML entry and both sets of decoding expectations are built from this one code, so
        /// changing it changes every expected value below.
        /// </summary>
        const string Code = "МИР С-04.05-230-5(100)-RP-KS1IT4N-EZ-D";

        [Fact]
        public void SerialLooksUpDeviceCodeInfoFromXml()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<?xml version=\"1.0\"?><ArrayOfDeviceCodeInfo><DeviceCodeInfo><DeviceCode>" + Code
                    + "</DeviceCode><HasPLC>true</HasPLC><DeviceType>500006</DeviceType><RelayCount>1</RelayCount><HopeCode>987654</HopeCode>"
                    + "<DeviceName>МИР С-04</DeviceName></DeviceCodeInfo></ArrayOfDeviceCodeInfo>");
                HopeToDevice.Init(path);
                // The serial starts with the HopeCode 987654 from the XML, so it finds that entry.
                var info = HopeToDevice.GetDeviceInfo("987654000123");
                Assert.Equal(new object[] { 500006, true, 1, "МИР С-04" }, new object[] { info.DeviceType, info.HasPLC, info.RelayCount, info.DeviceName });
                // Here the sixth digit differs from the HopeCode, and in the next lookup the
                // serial is shorter than the HopeCode; both come back as default info rather than
                // null.
                Assert.True(HopeToDevice.GetDeviceInfo("987655000123").IsDefault());
                Assert.True(HopeToDevice.GetDeviceInfo("98765").IsDefault());

                // Unparseable XML is written to the same path and loaded again.
                File.WriteAllText(path, "<ArrayOfDeviceCodeInfo><broken");
                HopeToDevice.Init(path);
                // The entry from the earlier good file is still found, so a failed Init keeps the
                // table already loaded.
                Assert.Equal(500006, HopeToDevice.GetDeviceInfo("987654000123").DeviceType);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void DeviceCodeIsDecoded()
        {
            var f = DeviceFeatures.TryParse(Code);
            Assert.Equal(new object[] { "МИР С-04", 500006, "0,5/1,0", 230f, 5, 100, 1, true, true, true, true, true, true, true, "DLMS/COSEM" },
                new object[] { f.DisplayName, f.DeviceType, f.Accuracy, f.NominalVoltage, f.NominalAmperage, f.MaxAmperage, f.CountRS485,
                    f.HasPLC, f.HasRelay, f.HasAuxRelay, f.HasTS, f.HasNeutralControl, f.ForOutdoorInstallation, f.HasZigBeeSlot, f.Protocol });

            var i = new DeviceCodeInfo();
            // Parse takes the HopeCode and the device code and returns true on success. Its
            // formats differ from DeviceFeatures: the accuracy is "0.5 / 1.0" instead of
            // "0,5/1,0", the voltage is a double, and the link channels are listed as text.
            Assert.True(i.Parse("987654", Code));
            Assert.Equal(new object[] { 500006, "0.5 / 1.0", 230.0, 5, 100, "RS485, PLC", 1, 4, true, true, true, "DLMS/COSEM" },
                new object[] { i.DeviceType, i.AccuracyClass, i.RatedVoltage, i.AmperageBase, i.AmperageMax, i.LinkChannels, i.RelayCount,
                    i.TSCount, i.NeutralCurrentControl, i.EquipmentPlacement, i.SlotZigBee, i.ExchangeProtocol });
        }

        /// <summary>
        /// Each code changes one part of a well-formed code; any one such fault makes TryParse
        /// return null instead of a partly filled result.
        /// </summary>
        [Theory]
        [InlineData("МИР С-04.05-230-5-100-RP-K-D")]    // current not in the form 5(100)
        [InlineData("МИР С-04-230-5(100)-RP-K-D")]       // no accuracy after the name
        [InlineData("МИР С-04.05-230-5(100)-RP-K-DL")]   // protocol longer than one letter
        public void MalformedCodeGivesNoFeatures(string code)
        {
            Assert.Null(DeviceFeatures.TryParse(code));
        }
    }
}
