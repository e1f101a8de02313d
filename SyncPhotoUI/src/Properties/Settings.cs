using System.Configuration;

namespace SyncPhotoUI.Properties
{
    /// <summary>
    /// The app's settings: Culture and ExportPath are the user's (saved by Save()); UpdateUrl is
    /// the address asked for the newest version (applicationSettings in app.config).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Culture
        {
            get { return (string)this["Culture"]; }
            set { this["Culture"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ExportPath
        {
            get { return (string)this["ExportPath"]; }
            set { this["ExportPath"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string UpdateUrl
        {
            get { return (string)this["UpdateUrl"]; }
        }
    }
}
