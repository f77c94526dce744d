/*
 * XML shape of the night mode: the three phase flags are written directly, while XmlSerializer
 * skips both TimeSpan properties and writes them instead through string properties as xs:duration
 * elements.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Grid.Model.Schedule.Relay.Serialization
{
    [Serializable]
    public class ScheduleNightMode
    {
        public ScheduleNightMode()
        {
        }

        public ScheduleNightMode(Model.Schedule.Relay.ScheduleNightMode nightMode)
        {
            if (nightMode == null)
                throw new ArgumentNullException("nightMode");

            SwitchOffTime = nightMode.SwitchOffTime;
            SwitchOnTime = nightMode.SwitchOnTime;
            TurnOffPhaseA = nightMode.SwitchOffPhaseA;
            TurnOffPhaseB = nightMode.SwitchOffPhaseB;
            TurnOffPhaseC = nightMode.SwitchOffPhaseC;
        }

        [XmlIgnore]
        public TimeSpan SwitchOffTime { get; set; }

        [XmlIgnore]
        public TimeSpan SwitchOnTime { get; set; }

        public bool TurnOffPhaseA { get; set; }
        public bool TurnOffPhaseB { get; set; }
        public bool TurnOffPhaseC { get; set; }

        /// <summary>
        /// Named BeginString but carries SwitchOffTime under the element name SwitchOffTime;
        /// XmlConvert writes two hours as PT2H, and a missing or empty value reads back as zero.
        /// </summary>
        [Browsable(false)]
        [XmlElement(DataType = "duration", ElementName = "SwitchOffTime")]
        public string BeginString
        {
            get { return XmlConvert.ToString(SwitchOffTime); }
            set { SwitchOffTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        /// <summary>
        /// Same conversion for SwitchOnTime, under the element name SwitchOnTime.
        /// </summary>
        [Browsable(false)]
        [XmlElement(DataType = "duration", ElementName = "SwitchOnTime")]
        public string EndString
        {
            get { return XmlConvert.ToString(SwitchOnTime); }
            set { SwitchOnTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }
    }
}
