/*
 * Serializable settings for a mobile poll: a Begin to End range and five flags choosing which
 * kinds of data the poll collects.
 */
using System;
using System.Runtime.Serialization;

namespace Grid.DataMiner.Mobile
{
    [Serializable]
    [DataContract]
    public class Config
    {
        [DataMember]
        public DateTime Begin;
        [DataMember]
        public DateTime End;
        [DataMember]
        public bool Profile;
        [DataMember]
        public bool DayProfile;
        [DataMember]
        public bool MonthProfile;
        [DataMember]
        public bool EventsLog;
        [DataMember]
        public bool TimeSync;

        /// <summary>
        /// Конфигурация по умолчанию - все параметры собираем, с начала предыдущего месяца
        /// </summary>
        public Config()
        {
            // Subtracting Day minus one days lands on the 1st of this month, and AddMonths(-1)
            // then moves to the 1st of the previous month; on the 15th, AddDays(-14) gives the
            // 1st.
            Begin = DateTime.Today.AddDays(-DateTime.Today.Day + 1).AddMonths(-1);
            End = DateTime.Today;
            Profile = DayProfile = MonthProfile = EventsLog = TimeSync = true;
        }
    }
}
