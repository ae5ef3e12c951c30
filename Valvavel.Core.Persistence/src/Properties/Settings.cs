namespace Valvavel.Core.Persistence.Properties
{
    /// <summary>
    /// Application settings of the persistence library, read from the applicationSettings section
    /// "Valvavel.Core.Persistence.Properties.Settings" of the application's config file.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings _defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _defaultInstance; }
        }

        /// <summary>
        /// Folder of the xml configuration (EntityContext, Entities, QueryEntities, Actions); relative to the exe config.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue(@".\")]
        public string ConfigurationPath
        {
            get { return (string)this["ConfigurationPath"]; }
        }

        /// <summary>
        /// Command timeout in seconds.
        /// </summary>
        [System.Configuration.ApplicationScopedSetting]
        [System.Configuration.DefaultSettingValue("30")]
        public int QueryCommandTimeout
        {
            get { return (int)this["QueryCommandTimeout"]; }
        }
    }
}
