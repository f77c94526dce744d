/*
 * XML-serializable mirror of the relay schedule: the copying constructor flattens a model into
 * record and night-mode proxies for Save, and ToModel rebuilds a fresh model through Schedule.Set
 * after Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grid.Model.Schedule.Relay.Serialization
{
    [Serializable]
    public class Schedule
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// reading.
        /// </summary>
        public Schedule()
        {
        }

        public Schedule(Model.Schedule.Relay.Schedule schedule)
        {
            if (schedule == null)
                throw new ArgumentNullException("schedule");

            Records = schedule.Records.Select(r => new ScheduleRecord(r)).ToList();
            NightMode = new ScheduleNightMode(schedule.NightMode);
        }

        public List<ScheduleRecord> Records { get; set; }
        public ScheduleNightMode NightMode { get; set; }

        internal Model.Schedule.Relay.Schedule ToModel()
        {
            var schedule = new Model.Schedule.Relay.Schedule();

            schedule.Set(this);

            return schedule;
        }
    }
}
