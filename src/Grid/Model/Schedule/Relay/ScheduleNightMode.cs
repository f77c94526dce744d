/*
 * Night-mode setting of a schedule: an off time, an on time and three phase flags, with value
 * equality over all five and a copy-in from the serialization proxy.
 */
using System;

namespace Grid.Model.Schedule.Relay
{
    public class ScheduleNightMode : IEquatable<ScheduleNightMode>
    {
        public TimeSpan SwitchOffTime { get; set; }
        public TimeSpan SwitchOnTime { get; set; }
        public bool SwitchOffPhaseA { get; set; }
        public bool SwitchOffPhaseB { get; set; }
        public bool SwitchOffPhaseC { get; set; }

        /// <summary>
        /// Enabled when at least one phase is flagged; the times alone never enable it.
        /// </summary>
        public bool IsEnabled
        {
            get { return SwitchOffPhaseA || SwitchOffPhaseB || SwitchOffPhaseC; }
        }

        public bool Equals(ScheduleNightMode other)
        {
            if (other == null)
                return false;

            return
                SwitchOffTime == other.SwitchOffTime && 
                SwitchOnTime == other.SwitchOnTime &&
                SwitchOffPhaseA == other.SwitchOffPhaseA &&
                SwitchOffPhaseB == other.SwitchOffPhaseB &&
                SwitchOffPhaseC == other.SwitchOffPhaseC;
        }

        /// <summary>
        /// Maps the proxy's TurnOffPhase flags onto the SwitchOffPhase properties.
        /// </summary>
        internal void Set(Serialization.ScheduleNightMode nightMode)
        {
            if (nightMode == null)
                throw new ArgumentNullException("nightMode");

            SwitchOffTime = nightMode.SwitchOffTime;
            SwitchOnTime = nightMode.SwitchOnTime;
            SwitchOffPhaseA = nightMode.TurnOffPhaseA;
            SwitchOffPhaseB = nightMode.TurnOffPhaseB;
            SwitchOffPhaseC = nightMode.TurnOffPhaseC;
        }
    }
}
