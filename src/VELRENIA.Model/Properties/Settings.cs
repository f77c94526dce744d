/*
 * Exposes the model's configuration values through ApplicationSettingsBase: six application-scoped
 * strings that have only getters here, and one user-scoped string collection that can also be set.
 * Each property reads its value by key from the settings store and falls back to its
 * DefaultSettingValue when the configuration has none. Default hands out one shared synchronized
 * instance.
 */
namespace VELRENIA.Model.Properties
{
    /// <summary>
    /// The model's settings: the dictionary base and the address-space file (ApplicationContext),
    /// the folder and files of the device-state, threshold-action and relay-action dictionaries
    /// (StateConfigurator), and the saved expand state of the level-3 tree (SubObjectExpando).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so reads and writes through Default are thread-safe.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Dictionary.xml")]
        public string DictionaryBaseName
        {
            // The indexer key must match the property name, because the settings base finds values
            // by property name.
            get { return (string)this["DictionaryBaseName"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("AddressSpaceNG.xml")]
        public string AddressSpaceStoreXML
        {
            get { return (string)this["AddressSpaceStoreXML"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Plugins/DlmsCosemFiles")]
        public string DictionariesFolder
        {
            get { return (string)this["DictionariesFolder"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("DeviceState.xml")]
        public string DeviceStateXml
        {
            get { return (string)this["DeviceStateXml"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("ThresholdActions.xml")]
        public string ThresholdActionsXml
        {
            get { return (string)this["ThresholdActionsXml"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("RelayActions.xml")]
        public string RelayActionsXml
        {
            get { return (string)this["RelayActionsXml"]; }
        }

        /// <summary>
        /// No default value is declared, so this reads null until it is first set; callers must
        /// handle null.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        public global::System.Collections.Specialized.StringCollection Level3TreeState
        {
            get { return (global::System.Collections.Specialized.StringCollection)this["Level3TreeState"]; }
            // Setting it changes only the in-memory value; it is stored once Save is called on the
            // instance.
            set { this["Level3TreeState"] = value; }
        }
    }
}
