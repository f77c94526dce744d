/*
 * Keeps a tariff calendar in three lists: days holding hourly tariffs, weeks pointing at seven
 * days, and seasons pointing at one week. Links are object references that the add and set methods
 * check for membership. Removing a day or week is refused while something still points at it. Save
 * turns references into list positions inside XML proxies, and Load rebuilds days, then weeks,
 * then seasons, so each position resolves to an object already created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Grid.Model.Tariffs
{
    public class TariffCalendar
    {
        private readonly List<TariffDay> _days;
        private readonly List<TariffWeek> _weeks;
        private readonly List<TariffSeason> _seasons;

        public TariffCalendar()
        {
            _days = new List<TariffDay>();
            _weeks = new List<TariffWeek>();
            _seasons = new List<TariffSeason>();
        }

        /// <summary>
        /// CalendarProxy keeps list order, so the saved positions still match after Load.
        /// </summary>
        public void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var calendar = CalendarProxy();

            var xmlSerilizer = new XmlSerializer(calendar.GetType());
            xmlSerilizer.Serialize(stream, calendar);
        }

        public static TariffCalendar Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var xmlSerilizer = new XmlSerializer(typeof(XmlSerialization.Calendar));
            var calendarProxy = (XmlSerialization.Calendar)xmlSerilizer.Deserialize(stream);
            var calendar = new TariffCalendar();
            calendar.Name = calendarProxy.Name;

            // CopyTo writes into the 24-slot array the new day already owns; a stored array longer
            // than that throws.
            foreach (var day in calendarProxy.Days)
            {
                var createdDay = calendar.AddDay();
                createdDay.Name = day.Name;
                day.HoursTariffs.CopyTo(createdDay.HoursTariffs, 0);
            }

            foreach (var week in calendarProxy.Weeks)
            {
                // A week must start from an existing day, so the first day seeds every slot before
                // they are overwritten; this throws if weeks were stored without any day.
                var createdWeek = calendar.AddWeek(calendar.Days[0]);

                createdWeek.Name = week.Name;

                // Each stored value is a position in Days, in the order Save wrote them.
                for (var index = 0; index < week.DaysIndexes.Length; index++)
                    createdWeek.SetDay(index, calendar.Days[week.DaysIndexes[index]]);
            }

            foreach (var season in calendarProxy.Seasons)
            {
                // WeekIndex is a position in Weeks, all of which exist by this point.
                var createdSeason = calendar.AddSeason(calendar.Weeks[season.WeekIndex]);

                createdSeason.Name = season.Name;
                createdSeason.StartTime = season.StartTime;
            }

            return calendar;
        }

        public static TariffCalendar Load(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            return Load(new MemoryStream(buffer));
        }

        public TariffDay AddDay()
        {
            var day = new TariffDay();

            _days.Add(day);

            return day;
        }

        /// <summary>
        /// Refused while any week uses the day in any slot; a day not in the calendar is simply not
        /// removed.
        /// </summary>
        public void RemoveDay(TariffDay day)
        {
            if (_weeks.Any(w => w.Days.Contains(day)))
                throw new InvalidOperationException(Common.Strings.Properties.Resources.DayCannotBeRemovedCauseOfLiveLinksOnIt);

            _days.Remove(day);
        }

        public TariffWeek AddWeek(TariffDay day)
        {
            CheckDay(day);

            var week = new TariffWeek(day);

            _weeks.Add(week);

            return week;
        }

        /// <summary>
        /// Refused while any season points at the week; seasons themselves can be removed freely.
        /// </summary>
        public void RemoveWeek(TariffWeek week)
        {
            if (_seasons.Any(s => s.Week == week))
                throw new InvalidOperationException(Common.Strings.Properties.Resources.WeekCannotBeRemovedCauseOfLiveLinksOnIt);

            _weeks.Remove(week);
        }

        public TariffSeason AddSeason(TariffWeek week)
        {
            CheckWeek(week);

            var season = new TariffSeason();

            season.Week = week;

            _seasons.Add(season);

            return season;
        }

        public void RemoveSeason(TariffSeason season)
        {
            _seasons.Remove(season);
        }

        /// <summary>
        /// Both objects must belong to this calendar, and dayIndex is a slot from 0 to 6.
        /// </summary>
        public void SetDay(TariffWeek week, int dayIndex, TariffDay day)
        {
            CheckWeek(week);
            CheckDay(day);

            week.SetDay(dayIndex, day);
        }

        public void SetWeek(TariffSeason season, TariffWeek week)
        {
            CheckWeek(week);
            CheckSeason(season);

            season.Week = week;
        }

        /// <summary>
        /// Read-only wrappers over the live lists: they reflect later additions and removals, while
        /// the items, such as a day's hour array, stay editable.
        /// </summary>
        public ReadOnlyCollection<TariffDay> Days
        {
            get { return _days.AsReadOnly(); }
        }

        public ReadOnlyCollection<TariffWeek> Weeks
        {
            get { return _weeks.AsReadOnly(); }
        }

        public ReadOnlyCollection<TariffSeason> Seasons
        {
            get { return _seasons.AsReadOnly(); }
        }

        public string Name { get; set; }

        /// <summary>
        /// Membership is by reference, since TariffDay does not override Equals.
        /// </summary>
        private void CheckDay(TariffDay day)
        {
            if (day == null)
                throw new ArgumentNullException("day");

            if (_days.Contains(day) == false)
                throw new InvalidOperationException(Common.Strings.Properties.Resources.UnknownDay);
        }

        private void CheckSeason(TariffSeason season)
        {
            if (season == null)
                throw new ArgumentNullException("season");

            if (_seasons.Contains(season) == false)
                throw new InvalidOperationException(Common.Strings.Properties.Resources.UnknownSeason);
        }

        private void CheckWeek(TariffWeek week)
        {
            if (week == null)
                throw new ArgumentNullException("week");

            if (_weeks.Contains(week) == false)
                throw new InvalidOperationException(Common.Strings.Properties.Resources.UnknownWeek);
        }

        private XmlSerialization.Day ToDayProxy(TariffDay day)
        {
            return new XmlSerialization.Day { HoursTariffs = day.HoursTariffs.ToArray(), Name = day.Name };
        }

        /// <summary>
        /// Stores each slot as a position in _days: days [D0, D1] and a week with D1 in its last
        /// two slots give [0,0,0,0,0,1,1].
        /// </summary>
        private XmlSerialization.Week ToWeekProxy(TariffWeek week)
        {
            return new XmlSerialization.Week
                {
                    Name = week.Name,
                    DaysIndexes = week.Days.Select(d => _days.IndexOf(d)).ToArray()
                };
        }

        /// <summary>
        /// Stores the week as its position in _weeks.
        /// </summary>
        private XmlSerialization.Season ToSeasonProxy(TariffSeason season)
        {
            return new XmlSerialization.Season
                {
                    Name = season.Name,
                    StartTime = season.StartTime,
                    WeekIndex = _weeks.IndexOf(season.Week)
                };
        }

        private XmlSerialization.Calendar CalendarProxy()
        {
            return new XmlSerialization.Calendar
                {
                    Name = Name,
                    Days = _days.Select(ToDayProxy).ToArray(),
                    Weeks = _weeks.Select(ToWeekProxy).ToArray(),
                    Seasons = _seasons.Select(ToSeasonProxy).ToArray()
                };
        }
    }
}
