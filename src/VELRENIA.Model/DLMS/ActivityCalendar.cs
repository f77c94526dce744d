/*
 * Holds one tariff calendar as a passive-name octet string plus season, week and day profile
 * arrays, and pairs an active and a passive calendar with a logical name and an activation time.
 * SerializeInfo and DeserializeInfo handle the four calendar parts in one fixed order, each part
 * carrying its own type tag, so the two methods must keep that order in step.
 */
using System;
using System.Linq;
using System.IO;

namespace VELRENIA.Model.DLMS
{
    using ActivityCalendarClasses;

    public class ActivityCalendar
    {
        public const int MaxJumpsPerDay = 12;

        public OctetString CalendarNamePassive { get; set; }
        public DLMSArray<DLMSSeason> SeasonProfile { get; private set; }
        public DLMSArray<DLMSWeek> WeekProfile { get; private set; }
        public DLMSArray<DLMSDay> DayProfile { get; private set; }

        public ActivityCalendar()
        {
            this.CalendarNamePassive = new OctetString();
            this.SeasonProfile = new DLMSArray<DLMSSeason>();
            this.WeekProfile = new DLMSArray<DLMSWeek>();
            this.DayProfile = new DLMSArray<DLMSDay>();
        }

        /// <summary>
        /// Concatenates the four typed encodings with no outer count or tag, so a reader must
        /// expect exactly these parts back to back.
        /// </summary>
        public byte[] SerializeInfo()
        {
            var buffer = new MemoryStream();
            buffer.Append(this.CalendarNamePassive.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(this.SeasonProfile.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(this.WeekProfile.SerializeWithType(), ByteOrder.LoHi);
            buffer.Append(this.DayProfile.SerializeWithType(), ByteOrder.LoHi);

            return buffer.ToArray();
        }

        public void DeserializeInfo(byte[] buffer)
        {
            try
            {
                long offset = 0;
                // Each part's Deserialize returns the bytes it consumed, which moves offset to the
                // start of the next part.
                offset += this.CalendarNamePassive.Deserialize(buffer, offset);
                offset += this.SeasonProfile.Deserialize(buffer, offset);
                offset += this.WeekProfile.Deserialize(buffer, offset);
                this.DayProfile.Deserialize(buffer, offset);
            }
            catch { }
        }
    }

    public class FullActivityCalendar
    {

        public FullActivityCalendar()
        {
            this.LogicalName = new LogicalName();
            // Defaults to the local time at construction.
            this.ActivatePassiveCalendarTime = DateTime.Now;
            this.Active = new ActivityCalendar();
            this.Passive = new ActivityCalendar();
        }

        public LogicalName LogicalName { get; set; }
        public DateTime ActivatePassiveCalendarTime { get; set; }
        public ActivityCalendar Active { get; set; }
        public ActivityCalendar Passive { get; set; }
    }
}
