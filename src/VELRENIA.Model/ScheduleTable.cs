/*
 * Collection of schedule entries filled from raw DLMS bytes; null or empty data leaves a new table
 * empty and makes SetData clear existing items.
 */
using System.Linq;
using VELRENIA.Model.DLMS;

namespace VELRENIA.Model
{
	public class ScheduleTable : ObservableDLMSArray<ScheduleTableEntry>
	{
		public const int MaxEntryCount = 210;

		public ScheduleTable()
		{ }

		public ScheduleTable(byte[] rowData)
		{
			if (rowData == null || !rowData.Any())
				return;

			Deserialize(rowData, 0);
		}

		public void SetData(byte[] rowData)
		{
			if (rowData == null || !rowData.Any())
			{
				Items.Clear();
				return;
			}

			Deserialize(rowData, 0);
		}
	}
}
