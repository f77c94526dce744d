/*
 * Reads schedules from an XML file into lists of part-of-day switch records, each valid for a
 * range of year days, and converts a list into DLMS schedule entries.
 * AsunoScheduleManager.TryReadFromFile deserializes the XML classes and builds one
 * AsunoScheduleTable per Shedule element. DlmsTable runs the conversion again on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace VELRENIA.Model.Schedule
{
	using DateTime = DateTime;

	public class AsunoScheduleRecord
	{
		public PartOfDay PartOfDay;

		public DateTime SwitchTime { get; set; }

		public int DayBegin { get; set; }
		public int DayEnd { get; set; }
	}

	public class AsunoScheduleTable
	{
		public ScheduleTable DlmsTable
		{
			get { return ConvertToDlms( this ); }
		}

		private static ScheduleTable ConvertToDlms(AsunoScheduleTable asunoScheduleTable)
		{
			var dlmsTable = new ScheduleTable();

			// до сих пор не известно, можно ли задавать время переключения ночной программы без задания
			// интервала времени ( вдовтор). ... Так что так извращаемся
			var hasNightTimes = NightRecords(asunoScheduleTable.Items, dlmsTable);
			// When NightRecords has already taken numbers 1 and 2 for the every-day night and
			// morning entries, numbering continues from 3; otherwise it starts at 1.
			ushort startIndex = (ushort)(hasNightTimes ? 3 : 1);

			// The cap is checked only before each record, and records are taken in list order, so
			// later records are dropped once the table is full.
			for (int recordIdx = 0; recordIdx < asunoScheduleTable.Items.Count && dlmsTable.Items.Count < ScheduleTable.MaxEntryCount; recordIdx++)
			{
				var assunoRecord = asunoScheduleTable.Items[recordIdx];
				var script       = ScriptSelectorTypes.NoneScript;

				switch (assunoRecord.PartOfDay)
				{
					case PartOfDay.Morning:
						// The shared morning time is already covered by every-day entry 2, so
						// morning records add nothing here.
						if (hasNightTimes) continue;
						script = ScriptSelectorTypes.PowerOnPhasesABC;
						break;

					case PartOfDay.Day:
						script = ScriptSelectorTypes.PowerOffPhasesABC;
						break;

					case PartOfDay.Evening:
						script = ScriptSelectorTypes.PowerOnPhasesABC;
						break;

					case PartOfDay.Night:
						if (hasNightTimes) continue;

						// Without a shared night time, each night record yields two entries with
						// the same switch time and consecutive numbers: all phases on, then phase
						// A off.
						dlmsTable.Items.Add(DlmsEntry(ScriptSelectorTypes.PowerOnPhasesABC, assunoRecord, ref startIndex));
						script = ScriptSelectorTypes.PowerOffPhaseA;

						break;
				}

				dlmsTable.Items.Add(DlmsEntry(script, assunoRecord, ref startIndex));
			}

			return dlmsTable;
		}

		/// <summary>
		/// Succeeds only when all morning records share one SwitchTime and all night records share
		/// one. It then adds entry 1 (night time, phase A off) and entry 2 (morning time, all
		/// phases on). If there are no morning or no night records, there are zero groups and it
		/// returns false without adding anything.
		/// </summary>
		private static bool NightRecords(List<AsunoScheduleRecord> asunoRecords, ScheduleTable dlmsTable)
		{
			var morningGroups = from r in asunoRecords
								where r.PartOfDay == PartOfDay.Morning
								group r by r.SwitchTime;
			if (morningGroups.Count() != 1) return false;

			var nightGroups = from r in asunoRecords
							  where r.PartOfDay == PartOfDay.Night
							  group r by r.SwitchTime;
			if (nightGroups.Count() != 1) return false;

			dlmsTable.Items.Add(NightRecord(1, nightGroups.First().Key, ScriptSelectorTypes.PowerOffPhaseA));
			dlmsTable.Items.Add(NightRecord(2, morningGroups.First().Key, ScriptSelectorTypes.PowerOnPhasesABC));

			return true;
		}

		private static ScheduleTableEntry NightRecord(ushort index, DateTime switchTime, ScriptSelectorTypes script)
		{
			return new ScheduleTableEntry
			{
				ScriptSelector = script,
				Number         = index,
				SwitchTime     = switchTime,
				ValidityWindow = 1,
				IsEveryDay     = true,
			};
		}

		private static ScheduleTableEntry DlmsEntry(ScriptSelectorTypes script, AsunoScheduleRecord entry, ref ushort index)
		{
			var dlmsEntry = new ScheduleTableEntry
			{
				Number         = index++,
				ScriptSelector = script,
				SwitchTime     = entry.SwitchTime,
				ValidityWindow = 1,
				Enable         = true,
			};

			// DayEnd is the first day of the next block, or 366, so this block's last day is
			// DayEnd - 1. For example, Day elements 1 and 32 give ranges 1-31 and 32-365.
			dlmsEntry.SetUnyearTimes(entry.DayBegin, entry.DayEnd - 1);

			return dlmsEntry;
		}

		public List<AsunoScheduleRecord> Items { get; private set; }
		
		public int Number { get; set; }

		public AsunoScheduleTable()
		{
			Items = new List<AsunoScheduleRecord>();
		}
	}


	#region Xml

	[XmlType("PartOfDay")]
	public class AsunoShedulePartOfDay
	{
		[XmlAttribute("Type")]
		public int Type;

		[XmlAttribute("Time")]
		public string Time;
	}

	[XmlType("Day")]
	public class AsunoSheduleDay
	{
		[XmlAttribute("Number")]
		public int Number;

		[XmlElement("PartOfDay")]
		public List<AsunoShedulePartOfDay> Parts = new List<AsunoShedulePartOfDay>();
	}

	[XmlType("Shedule")]
	public class AsunoSheduleXml
	{
		[XmlAttribute("Code")]
		public int Code;

		[XmlElement("Day")]
		public List<AsunoSheduleDay> Days = new List<AsunoSheduleDay>();
	}

	[XmlType("SheduleManager")]
	public class AsunoScheduleManager
	{
		[XmlElement("Shedule")]
		public List<AsunoSheduleXml> Shedules;

		public static IEnumerable<AsunoScheduleTable> TryReadFromFile(string fileName)
		{
			try
			{
				using (var fs = File.OpenRead(fileName))
				using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
				{
					var serializer = new XmlSerializer(typeof(AsunoSheduleManagerRoot));
					var root       = serializer.Deserialize(reader) as AsunoSheduleManagerRoot;
					if (root == null || root.SheduleManager == null || root.SheduleManager.Shedules == null) return null;

					// ToList runs SheduleFromXml inside the try, so a Time value that cannot be
					// parsed is caught here and the whole read returns null.
					return root.SheduleManager.Shedules.Select( SheduleFromXml ).ToList();
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static AsunoScheduleTable SheduleFromXml(AsunoSheduleXml xmlShedule)
		{
			var item = new AsunoScheduleTable { Number = xmlShedule.Code };
			// Only the time of day comes from the file: TimeSpan.Parse of "18:30" added to today's
			// date gives today at 18:30.
			var now  = DateTime.Today;

			for (var dayIdx = 0; dayIdx < xmlShedule.Days.Count; dayIdx++)
			{
				var day    = xmlShedule.Days[dayIdx];
				// A block ends where the next Day element begins, so Day elements must be listed
				// in ascending Number order.
				var endDay = (dayIdx == xmlShedule.Days.Count - 1 ? 366 : xmlShedule.Days[dayIdx + 1].Number);

				foreach (var part in day.Parts)
					item.Items.Add(new AsunoScheduleRecord
					{
						DayBegin   = day.Number,
						DayEnd     = endDay,
						PartOfDay  = (PartOfDay)part.Type,
						SwitchTime = now.Add(TimeSpan.Parse(part.Time)),
					});
			}

			return item;
		}
	}

	[XmlType("Root")]
	public class AsunoSheduleManagerRoot
	{
		[XmlElement("SheduleManager")]
		public AsunoScheduleManager SheduleManager;
	}

	#endregion
}
