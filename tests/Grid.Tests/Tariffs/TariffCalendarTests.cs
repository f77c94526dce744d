/*
 * Builds a tariff calendar with two days, one week and one season, saves it to a stream, loads it
 * back and checks names, hourly tariffs and links. The links are checked by reference, so the
 * loaded week must point at the loaded days and the season at the loaded week.
 */
using System;
using System.IO;
using System.Linq;
using Grid.Model.Tariffs;
using Xunit;

namespace Grid.Tests.Tariffs
{
    public class TariffCalendarTests
    {
        [Fact]
        public void XmlRoundTripKeepsDaysWeeksAndSeasons()
        {
            var calendar = new TariffCalendar { Name = "Город" };
            var workday = calendar.AddDay();
            workday.Name = "Будни";
            // Hours 7 to 22 get tariff 2; the other eight hours keep their default.
            for (var h = 7; h < 23; h++) workday.HoursTariffs[h] = 2;
            var weekend = calendar.AddDay();
            weekend.Name = "Выходные";
            // The new week starts with all seven slots on the workday, and slots 5 and 6 are then
            // switched to the weekend.
            var week = calendar.AddWeek(workday);
            week.Name = "Неделя";
            calendar.SetDay(week, 5, weekend);
            calendar.SetDay(week, 6, weekend);
            var summer = calendar.AddSeason(week);
            summer.Name = "Лето";
            summer.StartTime = new DateTime(2024, 4, 1, 0, 0, 0);

            var stream = new MemoryStream();
            calendar.Save(stream);
            var loaded = TariffCalendar.Load(stream.ToArray());

            Assert.Equal("Город", loaded.Name);
            Assert.Equal(new[] { "Будни", "Выходные" }, loaded.Days.Select(d => d.Name));
            Assert.Equal(workday.HoursTariffs, loaded.Days[0].HoursTariffs);
            Assert.Equal(weekend.HoursTariffs, loaded.Days[1].HoursTariffs);
            // Mapping each slot back to its index in Days shows the links point at the loaded day
            // objects: five workdays, then two weekend days.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 1, 1 }, loaded.Weeks[0].Days.Select(d => loaded.Days.IndexOf(d)));
            Assert.Equal("Неделя", loaded.Weeks[0].Name);
            Assert.Same(loaded.Weeks[0], loaded.Seasons.Single().Week);
            Assert.Equal("Лето", loaded.Seasons[0].Name);
            Assert.Equal(summer.StartTime, loaded.Seasons[0].StartTime);
            // The weekend is still used by the week, so removing it must fail with the resource
            // message.
            var error = Assert.Throws<InvalidOperationException>(() => loaded.RemoveDay(loaded.Days[1]));
            Assert.Equal(Common.Strings.Properties.Resources.DayCannotBeRemovedCauseOfLiveLinksOnIt, error.Message);
        }
    }
}
