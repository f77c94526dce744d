/*
 * XML form of a relay schedule record, copied from the model record by the second constructor,
 * while XmlSerializer uses the parameterless one. The TimeSpan properties are marked ignored and
 * travel instead as xs:duration strings under their own element names.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Grid.Model.Schedule.Relay;

namespace Grid.Model.Schedule.Relay.Serialization
{
    [Serializable]
	public class ScheduleRecord
	{
		public ScheduleRecord()
		{
		}

		public ScheduleRecord(Grid.Model.Schedule.Relay.ScheduleRecord record)
		{
			if(record == null)
			{
				throw new ArgumentNullException("record");
			}

			Begin = record.Begin;
			End = record.End;
			SwitchOffTime = record.SwitchOffTime;
			SwitchOnTime = record.SwitchOnTime;
		}

		public DateTime Begin
		{
			get;
			set;
		}

		public DateTime End
		{
			get;
			set;
		}

		[XmlIgnore]
		public TimeSpan SwitchOffTime
		{
			get;
			set;
		}

		[XmlIgnore]
		public TimeSpan SwitchOnTime
		{
			get;
			set;
		}

		[XmlElement(DataType = "duration", ElementName = "SwitchOffTime")]
		[Browsable(false)]
		public string TurnOffTimeString
		{
			get
			{
				return XmlConvert.ToString(SwitchOffTime);
			}
			set
			{
				// An empty or missing value reads as zero. A non-empty string must be an
				// xs:duration, for example "PT1H30M" becomes 1:30:00, or XmlConvert throws.
				SwitchOffTime = string.IsNullOrEmpty(value)
									? TimeSpan.Zero
									: XmlConvert.ToTimeSpan(value);
			}
		}

		[XmlElement(DataType = "duration", ElementName = "SwitchOnTime")]
		[Browsable(false)]
		public string TurnOnTimeString
		{
			get
			{
				return XmlConvert.ToString(SwitchOnTime);
			}
			set
			{
				SwitchOnTime = string.IsNullOrEmpty(value)
								? TimeSpan.Zero
								: XmlConvert.ToTimeSpan(value);
			}
		}
	}
}
