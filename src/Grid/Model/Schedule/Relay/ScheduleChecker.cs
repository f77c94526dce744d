/*
 * Checks a relay schedule and lazily yields one ScheduleError per broken rule, so one record can
 * yield several errors and an empty sequence means every rule passed. ToDateTime places clock
 * times on 1 or 2 January 2000 so intervals crossing midnight compare as date ranges.
 */
using System;
using System.Collections.Generic;

namespace Grid.Model.Schedule.Relay
{
    public static class ScheduleChecker
    {
        /// <summary>
        /// As an iterator, this runs its argument checks only when enumeration starts, not at the
        /// call.
        /// </summary>
        public static IEnumerable<ScheduleError> GetScheduleErrors(Schedule schedule, int minPeriod, int maxPeriod)
        {
            if (schedule == null)
                throw new ArgumentNullException("schedule");

            if (minPeriod > maxPeriod)
                throw new ArgumentException();

            if (schedule.NightMode.IsEnabled && schedule.NightMode.SwitchOffTime == schedule.NightMode.SwitchOnTime)
                yield return new ScheduleError(Common.Strings.Properties.Resources.SwitchOnTimeCannotEqualsSwitchOffTime);

            foreach (var record in schedule.Records)
            {
                if (record.SwitchOnTime == record.SwitchOffTime)
                    yield return new ScheduleError(Common.Strings.Properties.Resources.SwitchOnTimeCannotEqualsSwitchOffTime, record);

                if (schedule.NightMode.IsEnabled)
                {
                    // Example: record on 18:00 and off 07:00 give Jan 1 18:00 to Jan 2 07:00;
                    // night off 02:00 lands on Jan 2, night on 04:00 lands on Jan 1 and moves to
                    // Jan 2, so the night lies strictly inside and passes.
                    var dateTimeBegin = new DateTime(2000, 1, 1).Add(record.SwitchOnTime);
                    var dateTimeEnd = ToDateTime(record.SwitchOffTime, record.SwitchOnTime);

                    var nightDateTimeBegin = ToDateTime(schedule.NightMode.SwitchOffTime, record.SwitchOnTime);
                    var nightDateTimeEnd = ToDateTime(schedule.NightMode.SwitchOnTime, schedule.NightMode.SwitchOffTime);

                    if (nightDateTimeEnd < nightDateTimeBegin)
                        nightDateTimeEnd = nightDateTimeEnd.AddDays(1);

                    if (nightDateTimeBegin <= dateTimeBegin || nightDateTimeBegin >= dateTimeEnd ||
                        nightDateTimeEnd <= dateTimeBegin || nightDateTimeEnd >= dateTimeEnd)
                    {
                        yield return new ScheduleError(Common.Strings.Properties.Resources.ScheduleRecordMustContainsNightModeInterval, record);
                    }
                }

                // Length counts the inclusive last second, so Jan 1 00:00 to Jan 10 23:59:59
                // measures 10 days.
                if ((record.End.AddSeconds(1) - record.Begin).TotalDays > maxPeriod)
                    yield return new ScheduleError(Common.Strings.Properties.Resources.ScheduleRecordPeriodOutOfRange, record);

                // Only records starting on the 1st are held to the minimum, so shorter records
                // later in a month pass.
                if (record.Begin.Day == 1 && (record.End.AddSeconds(1) - record.Begin).TotalDays < minPeriod)
                    yield return new ScheduleError(Common.Strings.Properties.Resources.ScheduleRecordPeriodOutOfRange, record);

                if (record.Begin.Month != record.End.Month)
                    yield return new ScheduleError(Common.Strings.Properties.Resources.ScheduleRecordBeginAndEndMustBeInSameMonth, record);
            }
        }

        /// <summary>
        /// An earlier clock time than previous is taken as the next day.
        /// </summary>
        public static DateTime ToDateTime(TimeSpan current, TimeSpan previous)
        {
            if (current < previous)
                return new DateTime(2000, 1, 2).Add(current);

            return new DateTime(2000, 1, 1).Add(current);
        }
    }
}
