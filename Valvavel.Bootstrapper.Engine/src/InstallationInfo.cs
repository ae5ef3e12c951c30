namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// The numeric values are part of the contract, since Unknown is 0 and is what a default value
    /// reads as.
    /// </summary>
    public enum UpdateState
    {
        /// <summary>
        /// Not yet known.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Ready to begin checking for updates.
        /// </summary>
        Initializing = 1,

        /// <summary>
        /// Currently checking for updates.
        /// </summary>
        Checking = 2,

        /// <summary>
        /// Current version.
        /// </summary>
        Current = 3,

        /// <summary>
        /// A newer version is available.
        /// </summary>
        Available = 4,

        /// <summary>
        /// Checking for updates has failed.
        /// </summary>
        Failed = 5,

        /// <summary>
        /// An older version of the bundle is installed and this bundle updates it.
        /// </summary>
        Update = 6
    }

    /// <summary>
    /// Initializing is 0, so a state that was never set reads as not yet started, not as absent.
    /// </summary>
    public enum InstallationState
    {
        /// <summary>
        /// The bootstrapper has not started yet.
        /// </summary>
        Initializing = 0,

        /// <summary>
        /// The product is not installed locally.
        /// </summary>
        DetectedAbsent = 1,

        /// <summary>
        /// The product is at least partially installed locally.
        /// </summary>
        DetectedPresent = 2,

        /// <summary>
        /// A newer version of the product is installed locally.
        /// </summary>
        DetectedNewer = 3,

        /// <summary>
        /// The bootstrapper is applying changes to the system.
        /// </summary>
        Applying = 4,

        /// <summary>
        /// The bootstrapper has completed applying changes to the system.
        /// </summary>
        Applied = 5,

        /// <summary>
        /// The bootstrapper has failed.
        /// </summary>
        Failed = 6
    }

    /// <summary>
    /// Unknown at 0 keeps a result that was never set apart from Success or Failed.
    /// </summary>
    public enum InstallResult
    {
        Unknown = 0,
        Success = 1,
        Failed = 2,
    }

    /// <summary>
    /// The mode sets which actions are allowed. Blocked only informs the user and must not lead to
    /// changes, while Maintenance may still update what is needed.
    /// </summary>
    public enum InstallationMode
    {
        /// <summary>
        /// in this mode we install or update the full system
        /// </summary>
        Installation = 0,

        /// <summary>
        /// in this mode we maintain (install or update) the system, but that update or install is blocked due missing dependencies in the system
        /// the bootstrapper itself can update all needed stuff, but it should inform about dependencies (ebx is missing as server)
        /// </summary>
        Maintenance = 1,

        /// <summary>
        /// if the full package is not installed, another client or server is installed, then we have to install an addon
        /// in this mode we can only inform the user that the action is blocked and why, but we must not allow changes based on some blocking requirements
        /// </summary>
        Blocked = 2,

        /// <summary>
        /// if the full package and some addons (client and or server) are installed, then we have to maintain installation for the addons only
        /// </summary>
        BlockedAddOn = 3,

        /// <summary>
        /// mode, if the currenty installed version is the same like the mode parameter setupType
        /// </summary>
        InstalledVersionMaintenance = 4,

        /// <summary>
        /// an older version of the bundle is installed, this bundle replaces it
        /// </summary>
        Update = 5

    }

    /// <summary>
    /// Each Description text is the exact name of the installer or bundle variable that the value
    /// reads or writes. Renaming a member is harmless, but changing a Description breaks the link
    /// to that variable.
    /// </summary>
    public enum SettingsVariable
    {
        /// <summary>
        /// INSTALLDIR and the other upper-case names follow property naming, so their case must
        /// match the packages exactly.
        /// </summary>
        [System.ComponentModel.Description("INSTALLDIR")]
        InstallDir = 0,
        [System.ComponentModel.Description("LX_DATADIR")]
        DataDir = 1,
        [System.ComponentModel.Description("LX_DATASHARE")]
        DataShare = 2,
        [System.ComponentModel.Description("LX_INSTALLTYPE")]
        SetupType = 3,
        [System.ComponentModel.Description("SERIAL")]
        SerialNumber = 4,
        [System.ComponentModel.Description("LicenseTermsLink")]
        LicenseTermsLink = 5,
        [System.ComponentModel.Description("PrivacyLink")]
        PrivacyLink = 6,
        [System.ComponentModel.Description("InitiativeLink")]
        InitiativeLink = 7,
        [System.ComponentModel.Description("InstallationsHinweiseLink")]
        InstallationHintsLink = 8,
        /// <summary>
        /// These member names keep the German link names as they stand, so the variable names stay
        /// the same.
        /// </summary>
        [System.ComponentModel.Description("ZwischenversionLink")]
        ZwischenversionLink = 9,
        [System.ComponentModel.Description("DeinstallationsanleitungLink")]
        DeinstallationsanleitungLink = 10,
        [System.ComponentModel.Description("ServerNameFAQLink")]
        ServerNameFAQLink = 11,
        [System.ComponentModel.Description("INSTALLCLIENT")]
        InstallClient = 12,
        [System.ComponentModel.Description("NETSETUPFOLDER")]
        NetSetupFolder = 13,
        [System.ComponentModel.Description("LX_SERVER_HOSTNAME")]
        ServerName = 14,
        [System.ComponentModel.Description("ShopLink")]
        ShopLink = 15,
        [System.ComponentModel.Description("SkipScout")]
        SkipScout = 16,
        [System.ComponentModel.Description("InstallLayout")]
        InstallLayout = 17,
        [System.ComponentModel.Description("Server_Installation")]
        ServerInstallation = 18,
        [System.ComponentModel.Description("Client_Installation")]
        ClientInstallation = 19,
        [System.ComponentModel.Description("SERVER_DATADIR")]
        ServerDataDir = 20,
        /// <summary>
        /// Decides whether feedback includes a registry dump, which SendFeedback alone does not
        /// cover.
        /// </summary>
        [System.ComponentModel.Description("IncludeRegistryDumpInFeedback")]
        IncludeRegistryDumpInFeedback = 21,
        [System.ComponentModel.Description("DB_NAME")]
        DatabaseName = 22,
        [System.ComponentModel.Description("DB_SERVERNAME")]
        DatabaseServerName = 23,
        [System.ComponentModel.Description("DB_INSTANCE")]
        DatabaseInstanceName = 24,
        [System.ComponentModel.Description("DB_ADMIN")]
        DatabaseUserName = 25,
        /// <summary>
        /// Carries the database administrator password as a plain variable value, so it should not
        /// be logged or sent with feedback.
        /// </summary>
        [System.ComponentModel.Description("DB_ADMINPWD")]
        DatabasePassword = 26,
        [System.ComponentModel.Description("DB_USEEXISTINGINSTANCE")]
        DatabaseUseExistingInstance = 27,
        [System.ComponentModel.Description("DB_USEREMOTEINSTANCE")]
        DatabaseUseRemoteInstance = 28,
        [System.ComponentModel.Description("skipautoserial")]
        SkipAutoSerial = 29,
        [System.ComponentModel.Description("sendfeedback")]
        SendFeedback = 30,
        [System.ComponentModel.Description("LxPostgreSql")]
        LxPostgreSql = 31,
        /// <summary>
        /// The names below are the ones the setup UI reads and writes; ProgramDir is the same
        /// variable as InstallDir.
        /// </summary>
        [System.ComponentModel.Description("SETUP")]
        Setup = 32,
        [System.ComponentModel.Description("NETSETUP")]
        Netsetup = 33,
        [System.ComponentModel.Description("NETHOST")]
        Nethost = 34,
        [System.ComponentModel.Description("NETWORK")]
        Network = 35,
        [System.ComponentModel.Description("INSTALLDIR")]
        ProgramDir = 36,
        [System.ComponentModel.Description("INSTALLATIONDIR")]
        Installationdir = 37,
        [System.ComponentModel.Description("INSTDIR_REPLACED")]
        InstDirReplaced = 38,
        [System.ComponentModel.Description("DATADIRECTORY")]
        DataDirectory = 39,
        [System.ComponentModel.Description("QuickScout")]
        QuickScout = 40,
        [System.ComponentModel.Description("SINGLEPLACE")]
        SINGLEPLACE = 41,
        [System.ComponentModel.Description("S2M_ACTIVATE")]
        S2M_ACTIVATE = 42,
        [System.ComponentModel.Description("MW_INST_DONE")]
        MW_INST_DONE = 43,
        [System.ComponentModel.Description("USE_SINGLEPLACE_MESSAGEDB")]
        USE_SINGLEPLACE_MESSAGEDB = 44,
        [System.ComponentModel.Description("MODE")]
        Mode = 45,
        [System.ComponentModel.Description("PERSONALIZE")]
        Personalize = 46,
        [System.ComponentModel.Description("UPDATE")]
        Update = 47,
        [System.ComponentModel.Description("PATHTOLICENSEFILE")]
        PathToLicenseFile = 48,
        [System.ComponentModel.Description("LICENSETYPE")]
        LicenseType = 49,
        [System.ComponentModel.Description("USELICENCE")]
        UseLicence = 50,
        [System.ComponentModel.Description("COMPANYNAME")]
        CompanyName = 51,
        [System.ComponentModel.Description("NOTEPADREQUIRED")]
        NotepadRequired = 52,
        [System.ComponentModel.Description("LICENSEAVAILABLE")]
        LicenseAvailable = 53,
        [System.ComponentModel.Description("UPDATEISALLOWED")]
        UpdateIsAllowed = 54,
        [System.ComponentModel.Description("SQLMODE")]
        SqlMode = 55
    }

}
