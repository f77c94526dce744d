/*
 * Checks that DeviceStateParser turns status and hardware event codes into texts from an XML file,
 * including what it returns for unknown codes and bad files. It also checks that every relay mode
 * survives a round trip through its Info flags and GetRelayMode.
 */
using System.IO;
using VELRENIA.Model;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.RelayConfig;
using Xunit;

namespace Grid.Tests.Model
{
    public class DeviceStateAndRelayTests
    {
        [Fact]
        public void StateParserGivesEventTexts()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Event codes in the file are hexadecimal: '1F' is 31, '20' is 32 and '0A' is 10,
                // which is why the asserts pass decimal numbers.
                File.WriteAllText(path, "<DeviceState><StatusRegister><Events><Event Code='1F' Text='Вскрытие' TextOne='Вскрытие 1ф'/>"
                    + "<Event Code='20' Text='Реле'/></Events></StatusRegister><HardwareExceptionRegister><Events>"
                    + "<Event Code='0A' Text='Сбой часов'/></Events></HardwareExceptionRegister></DeviceState>");
                var parser = new DeviceStateParser();
                Assert.True(parser.Load(path));
                Assert.Equal("Вскрытие", parser.StatusRegisterCodeDescription(31));
                // With true, the parser returns TextOne when the event has one; code 32 has no
                // TextOne and falls back to Text.
                Assert.Equal("Вскрытие 1ф", parser.StatusRegisterCodeDescription(31, true));
                Assert.Equal("Реле", parser.StatusRegisterCodeDescription(32, true));
                // An unknown status code comes back as a message with the code in four hex digits
                // (33 gives 0x0021); an unknown hardware code gives one fixed text.
                Assert.Equal("Неизвестный код статуса 0x0021", parser.StatusRegisterCodeDescription(33));
                Assert.Equal("Сбой часов", parser.HardwareExcRegisterCodeDescription(10));
                Assert.Equal("Неизвестное событие", parser.HardwareExcRegisterCodeDescription(11));

                // A code that is not hexadecimal makes Load return false; the same parser then
                // gets false for a path that does not exist.
                File.WriteAllText(path, "<DeviceState><StatusRegister><Events><Event Code='XYZ' Text='x'/></Events></StatusRegister></DeviceState>");
                Assert.False(parser.Load(path));
                Assert.False(parser.Load(path + ".missing"));
            }
            finally { File.Delete(path); }
        }

        [Theory]
        [InlineData(RelayMode.Mode1)]
        [InlineData(RelayMode.Mode2)]
        [InlineData(RelayMode.Mode3)]
        [InlineData(RelayMode.Mode4)]
        [InlineData(RelayMode.Mode5)]
        [InlineData(RelayMode.Mode6)]
        public void RelayModeTableRoundTrips(RelayMode mode)
        {
            var info = mode.Info();
            // GetRelayMode rebuilds the mode from the three flags alone, so each of the six modes
            // needs a flag combination of its own for this to pass.
            Assert.Equal(mode, RelayExtentions.GetRelayMode(info.AutoReconnect, info.ManualDisconnect, info.ReconnectCommand));
        }
    }
}
