/*
 * One dated schedule entry: a Begin to End date range with the switch-off and switch-on clock
 * times that apply within it, comparable by value and buildable from its serialization proxy.
 */
using System;

namespace Grid.Model.Schedule.Relay
{
    public class ScheduleRecord : IEquatable<ScheduleRecord>
    {
        public ScheduleRecord()
        {
        }

        public ScheduleRecord(Serialization.ScheduleRecord record)
        {
            if (record == null)
                throw new ArgumentNullException("record");
            
            Begin = record.Begin;
            End = record.End;
            SwitchOffTime = record.SwitchOffTime;
            SwitchOnTime = record.SwitchOnTime;
        }

        public ScheduleRecord(DateTime begin, DateTime end, TimeSpan switchOffTime, TimeSpan switchOnTime)
        {
            Begin = begin;
            End = end;
            
            SwitchOffTime = switchOffTime;
            SwitchOnTime = switchOnTime;
        }

        public bool Equals(ScheduleRecord other)
        {
            if (other == null)
                return false;

            return
                Begin == other.Begin &&
                End == other.End &&
                SwitchOffTime == other.SwitchOffTime &&
                SwitchOnTime == other.SwitchOnTime;
        }

        /// <summary>
        /// End is inclusive and holds the last second of the range, as Generate builds it and
        /// ScheduleChecker measures it.
        /// </summary>
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public TimeSpan SwitchOffTime { get; set; }
        public TimeSpan SwitchOnTime { get; set; }
    }
}
