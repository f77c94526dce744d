/*
 * Gives typed access to the shared UI strings. Each static property passes its own name to Get,
 * which asks one lazily built ResourceManager for that entry in the culture held by Culture.
 */
namespace Common.Strings.Properties
{
    // Shared UI strings; the texts are in Resources.resx beside this file.
    public class Resources
    {
        /// <summary>
        /// Null until ResourceManager is first read; after that, every lookup goes through this one
        /// cached manager.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Internal, so code outside the assembly cannot create an instance; every member is static
        /// anyway.
        /// </summary>
        internal Resources() { }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            // Built on first access. The base name must match the embedded resources' full name,
            // or lookups throw MissingManifestResourceException. There is no lock, so two first
            // callers may each build a manager; either one gives the same answers.
            get { return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Common.Strings.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// Null lets the manager use the calling thread's CurrentUICulture. Being static, a value
        /// set here changes the lookups of every caller from then on.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Returns null when no culture in the fallback chain has an entry of that name.
        /// </summary>
        private static string Get(string name) { return ResourceManager.GetString(name, Culture); }

        /// <summary>
        /// Each property passes its own name as the key, so a property and its resource entry must
        /// be renamed together.
        /// </summary>
        public static string DayCannotBeRemovedCauseOfLiveLinksOnIt { get { return Get("DayCannotBeRemovedCauseOfLiveLinksOnIt"); } }
        public static string WeekCannotBeRemovedCauseOfLiveLinksOnIt { get { return Get("WeekCannotBeRemovedCauseOfLiveLinksOnIt"); } }
        public static string UnknownDay { get { return Get("UnknownDay"); } }
        public static string UnknownWeek { get { return Get("UnknownWeek"); } }
        public static string UnknownSeason { get { return Get("UnknownSeason"); } }
        public static string SwitchOnTimeCannotEqualsSwitchOffTime { get { return Get("SwitchOnTimeCannotEqualsSwitchOffTime"); } }
        public static string ScheduleRecordMustContainsNightModeInterval { get { return Get("ScheduleRecordMustContainsNightModeInterval"); } }
        public static string ScheduleRecordPeriodOutOfRange { get { return Get("ScheduleRecordPeriodOutOfRange"); } }
        public static string ScheduleRecordBeginAndEndMustBeInSameMonth { get { return Get("ScheduleRecordBeginAndEndMustBeInSameMonth"); } }
        public static string Error { get { return Get("Error"); } }
        public static string Object { get { return Get("Object"); } }
        public static string GsmRssiLevel1 { get { return Get("GsmRssiLevel1"); } }
        public static string GsmRssiLevel2 { get { return Get("GsmRssiLevel2"); } }
        public static string GsmRssiLevel3 { get { return Get("GsmRssiLevel3"); } }
        public static string GsmRssiLevel4 { get { return Get("GsmRssiLevel4"); } }
        public static string GsmRssiLevel5 { get { return Get("GsmRssiLevel5"); } }
        public static string GsmRssiLevel6 { get { return Get("GsmRssiLevel6"); } }
        public static string GsmRssiLevel7 { get { return Get("GsmRssiLevel7"); } }
        public static string GsmRssiLevel8 { get { return Get("GsmRssiLevel8"); } }
        public static string GsmSignalNotFound { get { return Get("GsmSignalNotFound"); } }
        public static string GsmQualityLevelMin { get { return Get("GsmQualityLevelMin"); } }
        public static string GsmQualityLevel { get { return Get("GsmQualityLevel"); } }
        public static string GsmQualityLevelMax { get { return Get("GsmQualityLevelMax"); } }
    }
}
