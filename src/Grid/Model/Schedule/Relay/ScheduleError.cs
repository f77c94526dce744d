/*
 * Carries one validation message and, for record-level errors, the offending record; the
 * one-argument constructor leaves Record null for schedule-wide errors such as the night-mode
 * check.
 */
using System;

namespace Grid.Model.Schedule.Relay
{
    public class ScheduleError
    {
        public readonly string ErrorMessage;
        public readonly ScheduleRecord Record;

        public ScheduleError(string message, ScheduleRecord record)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            ErrorMessage = message;

            if (record == null)
                throw new ArgumentNullException("record");

            Record = record;
        }

        public ScheduleError(string message)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            ErrorMessage = message;
        }
    }
}
