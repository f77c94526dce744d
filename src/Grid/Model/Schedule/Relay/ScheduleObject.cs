/*
 * Wraps an object-base item so its name and a schedule stored as a byte-array property can be read
 * and replaced, raising events on each accepted change. The schedule is deserialized lazily on
 * first read. Assigning a schedule serializes it into the source property and rebuilds the lazy
 * loader, so the next read reloads from the stored bytes.
 */
using System;
using Thread.Utils;

namespace Grid.Model.Schedule.Relay {
    public class ScheduleObject {
        /// <summary>
        /// Replaced on each assignment, never reset, so a previously cached schedule is not
        /// returned after a set.
        /// </summary>
        private Lazy<Schedule> _schedule;

        public ScheduleObject(IObjectBase scheduleObject) {
            if (scheduleObject == null) {
                throw new ArgumentNullException("scheduleObject");
            }

            SourceObject = scheduleObject;
            _schedule = new Lazy<Schedule>(LoadSchedule);
        }

        public IObjectBase SourceObject { get; }

        public string Name {
            get { return SourceObject.Name; }
            set {
                // Null, empty or whitespace names are ignored without raising NameChanged.
                if (!string.IsNullOrWhiteSpace(value)) {
                    SourceObject.Name = value;
                    if (NameChanged != null) {
                        new ScheduleObjectEventArgs(this).Raise(this, ref NameChanged);
                    }
                }
            }
        }

        public Schedule Schedule {
            get { return _schedule.Value; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                var stream = new System.IO.MemoryStream();
                value.Save(stream);
                SourceObject.Set(PropertyType.Schedule, stream.ToArray());
                _schedule = new Lazy<Schedule>(LoadSchedule);
                if (Changed != null) {
                    new ScheduleObjectEventArgs(this).Raise(this, ref Changed);
                }
            }
        }

        public event EventHandler<ScheduleObjectEventArgs> NameChanged;
        public event EventHandler<ScheduleObjectEventArgs> Changed;

        private Schedule LoadSchedule() {
            // Runs only on the first Schedule read after construction or assignment.
            return Schedule.Load(SourceObject.Get(PropertyType.Schedule, (byte[])null));
        }
    }
}
