// The data miner's settings (Grid.DataMiner.Properties.Settings), read by the Miner, the mobile poll and the
// plugins; the defaults stand in the attributes and an app.config may override them. The mobile poll's query
// settings are per user: it writes them back and saves them. QueryStartTime/QueryEndTime at 1900-01-01 mean unset.
namespace Grid.DataMiner.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// One synchronized instance for the whole process: every reader of Default shares it, and
        /// Synchronized wraps it for use from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped, so there is no setter and Save never writes it; the string default
        /// is converted to the property's type when read.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int MaxSandboxCountForLogicProcessor
        {
            get { return ((int)(this["MaxSandboxCountForLogicProcessor"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Plugins")]
        public string PluginsFolder
        {
            // Returned as stored; nothing here checks that the folder exists or makes the path
            // absolute.
            get { return ((string)(this["PluginsFolder"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ValneviaDrv")]
        public string ValneviaDrvLogsFolder
        {
            get { return ((string)(this["ValneviaDrvLogsFolder"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3600000")]
        public int DeviceScanningPeriod
        {
            // No unit is fixed here; the value is handed on as a bare int.
            get { return ((int)(this["DeviceScanningPeriod"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SearchHolesOnStart
        {
            // SearchHolesOnStart and HolesSearchOnPeriod are separate switches and both default to
            // True.
            get { return ((bool)(this["SearchHolesOnStart"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HolesSearchOnPeriod
        {
            get { return ((bool)(this["HolesSearchOnPeriod"])); }
        }

        /// <summary>
        /// The default 01:00:00 parses as one hour.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("01:00:00")]
        public global::System.TimeSpan HolesSearchPeriod
        {
            get { return ((global::System.TimeSpan)(this["HolesSearchPeriod"])); }
        }

        /// <summary>
        /// The default 2.00:00:00 parses as two days, in the days.hours:minutes:seconds form.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.00:00:00")]
        public global::System.TimeSpan HolesSearchDeep
        {
            get { return ((global::System.TimeSpan)(this["HolesSearchDeep"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutomaticSettingTime
        {
            get { return ((bool)(this["AutomaticSettingTime"])); }
        }

        /// <summary>
        /// Defaults to 5; as a plain int, nothing here rejects zero or a negative value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MinTimeDifferenceForCorrectionInSeconds
        {
            get { return ((int)(this["MinTimeDifferenceForCorrectionInSeconds"])); }
        }

        /// <summary>
        /// User-scoped: the setter changes only the in-memory value until Save is called on
        /// Default, which writes it to the user's own settings store. Later loads prefer that
        /// stored value to the attribute default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1900-01-01")]
        public global::System.DateTime QueryStartTime
        {
            // 1900-01-01 parses as midnight with DateTimeKind.Unspecified, so comparing it with
            // local or UTC times takes no offset into account.
            get { return ((global::System.DateTime)(this["QueryStartTime"])); }
            set { this["QueryStartTime"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1900-01-01")]
        public global::System.DateTime QueryEndTime
        {
            get { return ((global::System.DateTime)(this["QueryEndTime"])); }
            set { this["QueryEndTime"] = value; }
        }

        /// <summary>
        /// This and the next four query switches all default to True, so each is on until a saved
        /// user value turns it off.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QueryProfile
        {
            get { return ((bool)(this["QueryProfile"])); }
            set { this["QueryProfile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QueryDayProfile
        {
            get { return ((bool)(this["QueryDayProfile"])); }
            set { this["QueryDayProfile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QueryMonthProfile
        {
            get { return ((bool)(this["QueryMonthProfile"])); }
            set { this["QueryMonthProfile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QueryEvents
        {
            get { return ((bool)(this["QueryEvents"])); }
            set { this["QueryEvents"] = value; }
        }

        /// <summary>
        /// TimeSync is a user setting, separate from the application-scoped AutomaticSettingTime;
        /// each is read and stored on its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TimeSync
        {
            get { return ((bool)(this["TimeSync"])); }
            set { this["TimeSync"] = value; }
        }
    }
}
