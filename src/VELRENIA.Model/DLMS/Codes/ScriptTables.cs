namespace VELRENIA.Model.DLMS.Codes
{
	/// <summary>
	/// Only a logical name, with no class or attribute, so callers must build the full address.
	/// </summary>
	public static class ScriptTables
	{
		/// <summary>
		/// Таблица Script Table schedule, 0.0.10.128.100.255 
		/// </summary>
		public const string ScheduleScriptsLN ="0.0.10.128.100.255"; 
	}
}
