/*
 * Parses a NetMap XML string and checks that devices come back grouped by network in document
 * order, with numeric fields parsed, the serial number kept as text and the communication quality
 * mapped from its number; a network with no element in the XML yields an empty sequence.
 */
using System.Linq;
using Grid.DataMiner;
using Xunit;

namespace Grid.Tests.DataMiner
{
    public class NetMapTests
    {
        [Fact]
        public void ParsesDevicesPerNetwork()
        {
            var map = new NetMap(
                "<NetMap><PLC><Device Type='3' Id='1' ParentId='0' SerNo='0123' NetAddr='4000000000' CommQuality='2'/>" +
                "<Device Type='3' Id='2' ParentId='1' SerNo='0124' NetAddr='17' CommQuality='255'/></PLC>" +
                "<RF><Device Type='5' Id='65535' ParentId='0' SerNo='9' NetAddr='1' CommQuality='0'/></RF></NetMap>");

            var plc = map.DevicesOnPlc.ToList();
            Assert.Equal(2, plc.Count);
            // NetAddr 4000000000 is above int's maximum, so the address is read as unsigned.
            Assert.Equal(4000000000u, plc[0].Address);
            Assert.Equal(NetMap.CommunicationQuality.Excellent, plc[0].CommunicationQuality);
            Assert.Equal(new[] { 1, 2 }, plc.Select(d => d.Id));
            Assert.Equal(1, plc[1].ParentId);
            Assert.Equal("0124", plc[1].SerialNumber);
            Assert.Equal(NetMap.CommunicationQuality.Unknown, plc[1].CommunicationQuality);
            Assert.Equal(NetMap.GoneId, map.DevicesOnRf.Single().Id);
            Assert.Equal(5, map.DevicesOnRf.Single().Type);
            Assert.Empty(map.DevicesOnZigBee);
        }
    }
}
