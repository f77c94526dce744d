/*
 * Two immutable holders around a required ScheduleObject: event arguments naming the source
 * object, and the object paired with off and on time shifts.
 */
using System;

namespace Grid.Model.Schedule.Relay
{
    public class ScheduleObjectEventArgs : EventArgs
    {
        public ScheduleObjectEventArgs(ScheduleObject source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Source = source;
        }

        public ScheduleObject Source { get; private set; }
    }

    public class ScheduleObjectWithOffset
    {
        /// <summary>
        /// Takes the off shift before the on shift, the reverse of Schedule.Shift's parameter
        /// order.
        /// </summary>
        public ScheduleObjectWithOffset(ScheduleObject scheduleObject, TimeSpan offTimeShift, TimeSpan onTimeShift)
        {
            if (scheduleObject == null)
                throw new ArgumentNullException("scheduleObject");

            ScheduleObject = scheduleObject;
            OffTimeShift = offTimeShift;
            OnTimeShift = onTimeShift;
        }

        public ScheduleObject ScheduleObject { get; private set; }
        public TimeSpan OffTimeShift { get; private set; }
        public TimeSpan OnTimeShift { get; private set; }
    }
}
