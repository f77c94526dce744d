/*
 * Builds an activity calendar in memory with one season, one week and one day holding two script
 * actions, then serializes it and checks the start of the encoding. It then deserializes the bytes
 * into a fresh object and checks that both the bytes and the fields survive.
 */
using System.Linq;
using VELRENIA.Model.DLMS;
using VELRENIA.Model.DLMS.ActivityCalendarClasses;
using Xunit;

namespace Grid.Tests.Model
{
    public class ActivityCalendarTests
    {
        [Fact]
        public void CalendarRoundTrips()
        {
            var cal = new ActivityCalendar { CalendarNamePassive = new OctetString { Bytes = new byte[] { 0x54, 0x31 } } };
            cal.SeasonProfile.Items.Add(new DLMSSeason { SeasonProfileName = new OctetString { Bytes = new byte[] { 1 } }, WeekName = new OctetString { Bytes = new byte[] { 2 } } });
            cal.SeasonProfile.Items[0].SeasonStart.Date.Month = 4;
            cal.WeekProfile.Items.Add(new DLMSWeek { WeekName = new OctetString { Bytes = new byte[] { 2 } }, Monday = 1, Sunday = 2 });
            var day = new DLMSDay { DayId = 2 };
            day.DaySchedule.Items.Add(new DayProfileAction { StartTime = new OctetTime(7, 0, 0, 0), ScriptLogicalName = new LogicalName("0.0.10.0.100.255"), ScriptSelector = 1 });
            day.DaySchedule.Items.Add(new DayProfileAction { StartTime = new OctetTime(23, 0, 0, 0), ScriptLogicalName = new LogicalName("0.0.10.0.100.255"), ScriptSelector = 2 });
            cal.DayProfile.Items.Add(day);
            var bytes = cal.SerializeInfo();
            // The prefix follows DLMS type tags: 9 with length 2 before the passive name bytes,
            // then array tag 1 holding one element, then structure tag 2 with the season's three
            // fields.
            Assert.Equal(new byte[] { 9, 2, 0x54, 0x31, 1, 1, 2, 3 }, bytes.Take(8).ToArray());

            // A fresh calendar is filled only from the bytes, so everything checked below came
            // through the encoding.
            var back = new ActivityCalendar();
            back.DeserializeInfo(bytes);
            Assert.Equal(bytes, back.SerializeInfo());
            Assert.Equal(4, back.SeasonProfile.Items.Single().SeasonStart.Date.Month);
            Assert.Equal(2, back.WeekProfile.Items.Single().Sunday);
            Assert.Equal(new ushort[] { 1, 2 }, back.DayProfile.Items.Single().DaySchedule.Items.Select(a => a.ScriptSelector));
        }
    }
}
