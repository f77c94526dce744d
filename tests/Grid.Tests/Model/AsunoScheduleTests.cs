/*
 * Writes a one-schedule XML file to a temp path, reads it through AsunoScheduleManager and checks
 * the DLMS table it becomes; the file is removed whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using VELRENIA.Model;
using VELRENIA.Model.Schedule;
using Xunit;

namespace Grid.Tests.Model
{
    public class AsunoScheduleTests
    {
        [Fact]
        public void XmlScheduleBecomesDlmsTable()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<Root><SheduleManager><Shedule Code='7'>"
                    + "<Day Number='1'><PartOfDay Type='0' Time='06:00'/><PartOfDay Type='1' Time='08:00'/><PartOfDay Type='2' Time='18:00'/><PartOfDay Type='3' Time='23:00'/></Day>"
                    + "<Day Number='100'><PartOfDay Type='0' Time='06:00'/><PartOfDay Type='2' Time='20:00'/><PartOfDay Type='3' Time='23:00'/></Day>"
                    + "</Shedule></SheduleManager></Root>");
                var table = AsunoScheduleManager.TryReadFromFile(path).Single();
                Assert.Equal(7, table.Number);
                var rows = table.DlmsTable.Items;
                // The seven part-of-day entries across the two Day elements yield five rows,
                // numbered from 1 in order.
                Assert.Equal(new ushort[] { 1, 2, 3, 4, 5 }, rows.Select(r => r.Number).ToArray());
                Assert.Equal(new[] { ScriptSelectorTypes.PowerOffPhaseA, ScriptSelectorTypes.PowerOnPhasesABC, ScriptSelectorTypes.PowerOffPhasesABC,
                    ScriptSelectorTypes.PowerOnPhasesABC, ScriptSelectorTypes.PowerOnPhasesABC }, rows.Select(r => r.ScriptSelector).ToArray());
                Assert.True(rows[0].IsEveryDay && rows[1].IsEveryDay);
                Assert.Equal(new TimeSpan(23, 0, 0), rows[0].SwitchTime.TimeOfDay);
                // Day numbers act as days of the year where a period starts: the row begun by Day
                // 1 starts on day 1 and ends on day 99, the day before Day 100's period begins.
                Assert.Equal(new[] { 1, 99, 100 }, new[] { rows[2].BeginDayOfYear(), rows[2].EndDate.DayOfYear, rows[4].BeginDayOfYear() });
                // A missing file gives null rather than an exception.
                Assert.Null(AsunoScheduleManager.TryReadFromFile(path + ".missing"));
            }
            finally { File.Delete(path); }
        }
    }
}
