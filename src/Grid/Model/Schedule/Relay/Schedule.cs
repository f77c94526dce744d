/*
 * Holds a relay switching schedule as an ordered list of dated records plus one night-mode
 * setting, and builds, shifts, compares, copies and persists it. Save wraps this object in a
 * Serialization proxy and writes XML. Load reads a proxy back and rebuilds a model through ToModel
 * and Set. Copy chains the two through a memory stream. Generate fills a whole year with records
 * that never cross a month boundary, while Shift edits the existing records in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Grid.Model.Schedule.Relay
{
    public class Schedule : IEquatable<Schedule>
    {
        /// <summary>
        /// Kept in insertion order; Equals compares records position by position, so order matters.
        /// </summary>
        private readonly List<ScheduleRecord> _records;
        /// <summary>
        /// Created once and never replaced; Set and Generate change its properties instead, so a
        /// NightMode reference held by a caller stays attached to this schedule.
        /// </summary>
        private readonly ScheduleNightMode _nightMode;
        public const int MaxPeriodLength = 10;

        public Schedule()
        {
            _records = new List<ScheduleRecord>();
            _nightMode = new ScheduleNightMode();
        }

        public void Add(ScheduleRecord record)
        {
            _records.Add(record);
        }

        public void Remove(ScheduleRecord record)
        {
            _records.Remove(record);
        }

        public void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var schedule = new Serialization.Schedule(this);

            var xmlSerilizer = new XmlSerializer(schedule.GetType());

            xmlSerilizer.Serialize(stream, schedule);
        }

        /// <summary>
        /// Deep copy by XML round trip; the seek is needed because Save leaves the stream
        /// positioned at its end, where Load would find nothing to read.
        /// </summary>
        public Schedule Copy()
        {
            using (var tempStream = new MemoryStream())
            {
                Save(tempStream);

                tempStream.Seek(0, SeekOrigin.Begin);

                return Load(tempStream);
            }
        }

        /// <summary>
        /// Mutates the existing record objects, so anything else holding them sees the new times.
        /// </summary>
        public void Shift(TimeSpan onTimeShift, TimeSpan offTimeShift)
        {
            foreach (var record in Records)
            {
                record.SwitchOnTime = AddShift(record.SwitchOnTime, onTimeShift);
                record.SwitchOffTime = AddShift(record.SwitchOffTime, offTimeShift);
            }
        }

        /// <summary>
        /// Wraps the sum once into a single day: 23:00 plus 2h gives 25:00, which loses a day to
        /// become 01:00; 01:00 minus 3h gives -02:00, which gains a day to become 22:00.
        /// </summary>
        public static TimeSpan AddShift(TimeSpan time, TimeSpan shiftValue)
        {
            time = time.Add(shiftValue);

            if (time.Ticks < 0)
                time = time.Add(new TimeSpan(1, 0, 0, 0));
            else if (time.TotalDays >= 1)
                time = time.Subtract(new TimeSpan(1, 0, 0, 0));

            return time;
        }

        public static Schedule Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            var xmlSerilizer = new XmlSerializer(typeof(Serialization.Schedule));

            return ((Serialization.Schedule)xmlSerilizer.Deserialize(stream)).ToModel();
        }

        public static Schedule Load(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            return Load(new MemoryStream(buffer));
        }

        public static Schedule Generate(int periodInDays, TimeSpan switchOnTime, TimeSpan switchOffTime, ScheduleNightMode nightMode = null)
        {
            if (periodInDays < 1 || periodInDays > MaxPeriodLength)
                throw new ArgumentOutOfRangeException("periodInDays");

            if (switchOnTime.TotalHours > 24)
                throw new ArgumentOutOfRangeException("switchOnTime");

            if (switchOffTime.TotalHours > 24)
                throw new ArgumentOutOfRangeException("switchOffTime");

            if (switchOffTime == switchOnTime)
                throw new ArgumentException(Common.Strings.Properties.Resources.SwitchOnTimeCannotEqualsSwitchOffTime, "switchOnTime");

            var begin = new DateTime(2000, 1, 1);
            var end = new DateTime(2001, 1, 1);

            var schedule = new Schedule();

            while (begin < end)
            {
                // Days left until the first of next month, which caps each record so it ends in
                // its own month: with periodInDays 10, January yields Jan 1-10, 11-20, 21-30 and a
                // one-day record for Jan 31.
                var daysInMonth = (int)((new DateTime(begin.Year, begin.Month, 1).AddMonths(1) - begin).TotalDays);
                var days = Math.Min(periodInDays, daysInMonth);
                
                var endDateTime = begin.AddDays(days).AddSeconds(-1);

                // A record that would end on February 29 of leap year 2000 is cut back to the
                // 28th, leaving the 29th as its own one-day record: with period 10, Feb 21 stops
                // at Feb 28 23:59:59.
                if (begin.Month == 2 && begin.Day != 29 && endDateTime.Month == 2 && endDateTime.Day == 29)
                    endDateTime = endDateTime.AddDays(-1);

                schedule.Add(new ScheduleRecord(begin, endDateTime, switchOffTime, switchOnTime));

                begin = endDateTime.AddSeconds(1);
            }

            // Default times are 02:00 off and 04:00 on, with every phase flag left false, so
            // IsEnabled is false.
            if (nightMode == null)
            {
                schedule.NightMode.SwitchOffTime = new TimeSpan(2, 0, 0);
                schedule.NightMode.SwitchOnTime = new TimeSpan(4, 0, 0);
            }
            else
            {
                schedule.NightMode.SwitchOffTime = nightMode.SwitchOffTime;
                schedule.NightMode.SwitchOnTime = nightMode.SwitchOnTime;
                schedule.NightMode.SwitchOffPhaseA = nightMode.SwitchOffPhaseA;
                schedule.NightMode.SwitchOffPhaseB = nightMode.SwitchOffPhaseB;
                schedule.NightMode.SwitchOffPhaseC = nightMode.SwitchOffPhaseC;
            }

            return schedule;
        }

        /// <summary>
        /// SequenceEqual uses ScheduleRecord.Equals, so schedules match when night modes match and
        /// records agree in count, order and values.
        /// </summary>
        public bool Equals(Schedule other)
        {
            if (other == null)
                return false;

            return
                NightMode.Equals(other.NightMode) &&
                Records.SequenceEqual(other.Records);
        }

        public IEnumerable<ScheduleRecord> Records
        {
            get { return _records; }
        }

        public ScheduleNightMode NightMode
        {
            get { return _nightMode; }
        }

        public int RecordsCount
        {
            get { return _records.Count; }
        }

        public ScheduleRecord this[int index]
        {
            get { return _records[index]; }
            set { _records[index] = value; }
        }

        /// <summary>
        /// Replaces all records and overwrites the night mode from a deserialized proxy; ToModel
        /// calls it during Load.
        /// </summary>
        internal void Set(Serialization.Schedule schedule)
        {
            _records.Clear();

            foreach (var recordProxy in schedule.Records)
                Add(new ScheduleRecord(recordProxy));

            _nightMode.Set(schedule.NightMode);
        }
    }
}
