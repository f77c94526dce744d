/*
 * A named, dated season whose week is settable only within this assembly.
 */
using System;

namespace Grid.Model.Tariffs
{
    public class TariffSeason
    {
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public TariffWeek Week { get; internal set; }
    }
}
