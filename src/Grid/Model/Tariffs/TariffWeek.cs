/*
 * Seven day slots, all filled with the constructor's day at first and changed only through
 * internal SetDay, which TariffCalendar uses; an index outside 0 to 6 throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Grid.Model.Tariffs
{
    public class TariffWeek
    {
        private readonly List<TariffDay> _days;

        public TariffWeek(TariffDay day)
        {
            if (day == null)
                throw new ArgumentNullException("day");

            _days = new List<TariffDay>();

            for (var i = 0; i < 7; i++)
                _days.Add(day);
        }

        public string Name { get; set; }
        public ReadOnlyCollection<TariffDay> Days { get { return _days.AsReadOnly(); } }

        internal void SetDay(int index, TariffDay day)
        {
            _days[index] = day;
        }
    }
}
