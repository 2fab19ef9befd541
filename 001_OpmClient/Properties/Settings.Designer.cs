namespace OpmClient.Properties
{
    /// <summary>
    /// The user settings of Settings.settings.
    /// </summary>
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("en")]
        public string languageCode
        {
            get => (string)this["languageCode"];
            set => this["languageCode"] = value;
        }
    }
}
