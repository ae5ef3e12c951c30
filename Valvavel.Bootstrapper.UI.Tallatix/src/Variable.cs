/*
 * Lists installer variables, each tagged with a Description string, such as LX_INSTALLTYPE for
 * SetupType. The string often differs from the member name.
 */
using System.ComponentModel;

namespace Valvavel.Bootstrapper.UI.Tallatix
{
	/// <summary>
	/// Values are implicit from 0, so SkipAutoSerial is 28; inserting a member mid-list renumbers
	/// every member after it.
	/// </summary>
	public enum Variable
	{
    [Description("INSTALLDIR")]
    InstallDir = 0,
    [Description("LX_DATADIR")]
    DataDir,
    [Description("LX_DATASHARE")]
    DataShare,
    /// <summary>
    /// The maintenance page reads this variable and hides itself when its value is "2".
    /// </summary>
    [Description("LX_INSTALLTYPE")]
    SetupType,
    [Description("SERIAL")]
    SerialNumber,
    [Description("LicenseTermsLink")]
    LicenseTermsLink,
    [Description("PrivacyLink")]
    PrivacyLink,
    [Description("InstallationsHinweiseLink")]
    InstallationHintsLink,
    [Description("ZwischenversionLink")]
    ZwischenversionLink,
    [Description("DeinstallationsanleitungLink")]
    DeinstallationsanleitungLink,
    [Description("ServerNameFAQLink")]
    ServerNameFAQLink,
    [Description("INSTALLCLIENT")]
    InstallClient,
    [Description("NETSETUPFOLDER")]
    NetSetupFolder,
    [Description("LX_SERVER_HOSTNAME")]
    ServerName,
    [Description("ShopLink")]
    ShopLink,
    [Description("SkipScout")]
    SkipScout,
    [Description("InstallLayout")]
    InstallLayout,
    [Description("Server_Installation")]
    ServerInstallation,
    [Description("Client_Installation")]
    ClientInstallation,
    [Description("SERVER_DATADIR")]
    ServerDataDir,
    [Description("IncludeRegistryDumpInFeedback")]
    IncludeRegistryDumpInFeedback,
    [Description("DB_NAME")]
    DatabaseName,
    [Description("DB_SERVERNAME")]
    DatabaseServerName,
    [Description("DB_INSTANCE")]
    DatabaseInstanceName,
    [Description("DB_ADMIN")]
    DatabaseUserName,
    [Description("DB_ADMINPWD")]
    DatabasePassword,
    [Description("DB_USEEXISTINGINSTANCE")]
    DatabaseUseExistingInstance,
    [Description("DB_USEREMOTEINSTANCE")]
    DatabaseUseRemoteInstance,
		[Description("skipautoserial")]
		SkipAutoSerial,
	}
}
