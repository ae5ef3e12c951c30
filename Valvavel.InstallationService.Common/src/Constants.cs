namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// These names become registry keys, folder names and file names that existing installations
    /// already use, so changing one makes lookups miss the data that is already there.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The registry key for the Daten folder
        /// </summary>
        public const string DataFolderKey = @"software\tallatix\tallatix professional\verzeichnisse";

        /// <summary>
        /// The registry key for the Daten folder on server
        /// </summary>
        public const string DataFolderKeyOnServer = @"software\tallatix\Server\verzeichnisse";

        /// <summary>
        /// The registry value for the Daten folder
        /// </summary>
        public const string DataSubkey = "Daten";

        /// <summary>
        /// If NetSetupSubkey is not defined, this value is used instead
        /// </summary>
        public const string DataRootValue = "DatenRoot";

        /// <summary>
        /// Registry that represents the state of the installation
        /// </summary>
        public const string IsInstallationRunningKey = @"SOFTWARE\Tallatix\Tallatix Update Service\InProgress";

        /// <summary>
        /// The registry value without server for the Daten folder
        /// </summary>
        public const string DataNetSetupSubkey = "DatenNetsetup";

        public const string DataDirectoryName = "Daten";

        public const string NetSetupDirectoryName = "netsetup";

        public const string TallatixDirectoryName = "Tallatix";

        /// <summary>
        /// Lower-case company name under which the client-server updates.xml is kept.
        /// </summary>
        public const string DefaultCompanyName = "tallatix";

        public const string InstallationServiceDirectoryName = "InstallationService";

        public const string UpdatesDirectoryName = "updates";

        /// <summary>
        /// UpdateController also spells this name as a literal; keep the two the same.
        /// </summary>
        public const string UpdatesFileName = "updates.xml";

        public const string PotentialUpdatesFileName = "updates_potential.xml";

        /// <summary>
        /// Read from a package's own setup folder; only its first entry counts.
        /// </summary>
        public const string UpdateFile = "update.xml";

        public const string MsiLog = "MsiLog";

        public const string SettingsFile = @"InstallationService.xml";

        public const string InstallationServiceLogFile = @"InstallationService.log";

        public const string HistoryItemsFile = @"historyitems.xml";

        public const string ServiceName = @"Tallatix Update Service";

        /// <summary>
        /// The binding namespace of the service.
        /// </summary>
        public const string BindingNamespace = "https://lannetra-tallatix.com/installationservice";

        /// <summary>
        /// The from v15 initial port number to use when serving on a client station (it falls within the allowed port range for rapidEE)
        /// Do not just change this without a matching change in the firewall script for both STD and SRE
        /// </summary>
        public const int InitialREPortNumberForClient = 8797;

        /// <summary>
        /// The from v15 initial port number to use when serving on a server station
        /// Do not just change this without a matching change in the firewall script for both STD and SRE
        /// </summary>
        public const int InitialREPortNumberForServer = 8097;

    }
}
