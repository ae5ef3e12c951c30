/*
 * Loads config.xml from the folder of the assembly containing this class once, through the lazily
 * created Instance, and exposes its /bundleconfiguration settings as properties. The private
 * constructor builds LicenseCheck and NetworkConfiguration from the same XmlDocument, then
 * Initialize(XmlDocument) fills flags, registry locations, path lists and block collections; many
 * properties just forward to those two helper objects. A missing file yields an empty document, so
 * every setting keeps its field initializer. NeedsLicense, NetworkUser and DatabaseMigrationBlock
 * have setters, and a value set through one of them is what every later reader of Instance sees.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public class BootstrapperConfiguration
    {
        /// <summary>
        /// Both helpers are created once in Initialize() and back the forwarding properties such as
        /// NeedsLicense, FairusePath and NetSetupPath.
        /// </summary>
        private LicenseCheck _licenseCheck;
        private NetworkConfiguration _networkConfiguration;
        /// <summary>
        /// Each flag keeps its initial value when its element is absent: _installServerOnlyEnabled,
        /// _lineBlocksEnabled and _canStartProgram start true, the other flags start false.
        /// </summary>
        private bool _modeSelectionEnabled;
        private bool _installServerOnlyEnabled = true;
        private bool _blockClientServer = false;
        private bool _hideDataPath = false;
        private bool _hidePathSelection = false;
        private bool _databaseSelectionEnabled = false;
        private bool _hideInstallationHints;
        private bool _restoreInstallDirEnabled;
        private bool _lineBlocksEnabled = true;
        private bool _canStartProgram = true;
        private bool _includeRegistryDumpInFeedback = false;
        private bool _databaseMigrationBlock = false;

        private string _dataPathRegistryKey;

        /// <summary>
        /// Set together from the regpath, regkey and keyfile attributes of the installpath element;
        /// all three stay null when that element is absent.
        /// </summary>
        private string _installPathStdRegistryPath;
        private string _installPathStdRegistryKey;
        private string _installPathStdRegistryKeyFile;

        /// <summary>
        /// Same pattern as the install path fields, taken from the datapath element.
        /// </summary>
        private string _dataPathStdRegistryPath;
        private string _dataPathStdRegistryKey;
        private string _dataPathStdRegistryKeyFile;

        private string _versionRegistryKey;
        /// <summary>
        /// Parallel lists: index i in _dataPathExplicitPaths and in _dataPathExplicitKeyFiles comes
        /// from the same explicitdatapath element. Both, like _sqlDatabaseNames, are only created
        /// when the file has at least one entry, so they are null rather than empty otherwise.
        /// </summary>
        private List<string> _dataPathExplicitPaths;
        private List<string> _dataPathExplicitKeyFiles;
        private List<string> _sqlDatabaseNames;
        /// <summary>
        /// These collections start empty and are only appended to during parsing, so with no
        /// matching nodes they are empty, not null.
        /// </summary>
        private Collection<ApplicationBlockItem> _applicationBlocks = new Collection<ApplicationBlockItem>();
        private Collection<FairuseBitBlockItem> _fairuseBitBlocks = new Collection<FairuseBitBlockItem>();
        private readonly Collection<AddOnBaseProduct> _addonBaseProducts = new Collection<AddOnBaseProduct>();
        /// <summary>
        /// Null unless the file contains a servernamecheck element.
        /// </summary>
        private ServerNameCheck _serverNameCheck;
        private string _startApplicationRegKey;
        /// <summary>
        /// Maps the variable attribute of each removefromarp condition to its value attribute.
        /// </summary>
        private Dictionary<string, string> _conditionsToRemoveFromArp = new Dictionary<string, string>();
        /// <summary>
        /// Holds the first pushinformation/package node of the loaded document itself; null when
        /// absent.
        /// </summary>
        private XmlNode _pushInfoNode;
        private Collection<string> _removeFromPush = new Collection<string>();
        /// <summary>
        /// Computed once when the type is initialized: an assembly loaded from folder X gives
        /// X\config.xml.
        /// </summary>
        private static readonly string _configFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly()
            .Location), "config.xml");
        private static BootstrapperConfiguration _instance = null;
        /// <summary>
        /// Creates the configuration on first read. If the constructor throws, for example on a
        /// flag value bool.Parse rejects, the assignment never happens, _instance stays null and
        /// the next read parses the file again.
        /// </summary>
        public static BootstrapperConfiguration Instance => _instance ?? (_instance = new BootstrapperConfiguration());

        public bool ModeSelectionEnabled
        {
            get { return _modeSelectionEnabled; }
        }

        public bool BlockClientServer
        {
            get { return _blockClientServer; }
        }

        public bool HideDataPath
        {
            get { return _hideDataPath; }
        }

        public bool HidePathSelection
        {
            get { return _hidePathSelection; }
        }

        public bool DatabaseSelectionEnabled
        {
            get { return _databaseSelectionEnabled; }
        }

        public bool InstallServerOnlyEnabled
        {
            get { return _installServerOnlyEnabled; }
        }

        public bool RestoreInstallDirEnabled
        {
            get { return _restoreInstallDirEnabled; }
        }

        public bool LineBlocksEnabled
        {
            get { return _lineBlocksEnabled; }
        }

        public bool HideInstallationHints
        {
            get { return _hideInstallationHints; }
        }

        public bool CanStartProgram
        {
            get { return _canStartProgram; }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain a configuration.
        /// </summary>
        private BootstrapperConfiguration()
        {
            Initialize();
        }

        /// <summary>
        /// Builds both helper objects from the same document before the remaining settings are
        /// parsed.
        /// </summary>
        private void Initialize()
        {
            var xmlDoc = LoadSourceFile(_configFileName);
            _licenseCheck = new LicenseCheck(xmlDoc);
            _networkConfiguration = new NetworkConfiguration(xmlDoc);
            // Mode selection stays off unless a modeselection element enables it.
            _modeSelectionEnabled = false;

            Initialize(xmlDoc);
        }

        /// <summary>
        /// Reads and writes go straight to the shared LicenseCheck, so a value set here changes
        /// what every holder of Instance reads.
        /// </summary>
        public bool NeedsLicense
        {
            get { return _licenseCheck.Required; }
            set { _licenseCheck.Required = value; }
        }

        public bool IncludeRegistryDumpInFeedback
        {
            get { return _includeRegistryDumpInFeedback; }
        }

        /// <summary>
        /// Forwarded from LicenseCheck, like FairusePath below.
        /// </summary>
        public IList<ProductCodeTag> AllowedProductCodes
        {
            get { return _licenseCheck.AllowedProductCodes; }
        }

        public string FairusePath
        {
            get { return _licenseCheck.FairusePath; }
        }

        /// <summary>
        /// These network values, together with NetworkUser and WriteClientConfig, come from the
        /// NetworkConfiguration built from the same document.
        /// </summary>
        public string NetSetupPath
        {
            get { return _networkConfiguration.NetSetupPath; }
        }

        public string NetworkShare
        {
            get { return _networkConfiguration.NetworkShare; }
        }

        public string NetworkShareSetup
        {
            get { return _networkConfiguration.NetworkShareSetup; }
        }

        /// <summary>
        /// The setter writes into the shared NetworkConfiguration, overriding the value loaded from
        /// the file for all readers.
        /// </summary>
        public int NetworkUser
        {
            get { return _networkConfiguration.NetworkUser; }
            set { _networkConfiguration.NetworkUser = value; }
        }

        public bool WriteClientConfig
        {
            get { return _networkConfiguration.WriteClientConfig; }
        }

        public string DataPathRegistryKey
        {
            get { return _dataPathRegistryKey; }
        }

        public string InstallPathStdRegistryPath
        {
            get { return _installPathStdRegistryPath; }
        }

        public string InstallPathStdRegistryKey
        {
            get { return _installPathStdRegistryKey; }
        }

        public string InstallPathStdRegistryKeyFile
        {
            get { return _installPathStdRegistryKeyFile; }
        }

        public string DataPathStdRegistryPath
        {
            get { return _dataPathStdRegistryPath; }
        }

        public string DataPathStdRegistryKey
        {
            get { return _dataPathStdRegistryKey; }
        }

        public string DataPathStdRegistryKeyFile
        {
            get { return _dataPathStdRegistryKeyFile; }
        }

        /// <summary>
        /// Null when the file lists no explicit data paths; index i matches
        /// DataPathExplicitKeyFiles[i].
        /// </summary>
        public IList<string> DataPathExplicitPaths
        {
            get { return _dataPathExplicitPaths; }
        }

        public IList<string> DataPathExplicitKeyFiles
        {
            get { return _dataPathExplicitKeyFiles; }
        }

        public IList<string> SqlDatabaseNames
        {
            get { return _sqlDatabaseNames; }
        }

        /// <summary>
        /// The live collection is returned, so any item a caller adds or removes changes the shared
        /// configuration.
        /// </summary>
        public Collection<ApplicationBlockItem> ApplicationBlocks
        {
            get { return _applicationBlocks; }
        }

        public Collection<FairuseBitBlockItem> FairuseBitBlocks
        {
            get { return _fairuseBitBlocks; }
        }

        public Collection<AddOnBaseProduct> AddOnBaseProducts
        {
            get { return _addonBaseProducts; }
        }

        public string StartApplicationRegKey
        {
            get { return _startApplicationRegKey; }
        }

        public Dictionary<string, string> ConditionsToRemoveFromArp
        {
            get { return _conditionsToRemoveFromArp; }
        }

        public XmlNode PushInfoNode
        {
            get { return _pushInfoNode; }
        }

        public Collection<string> RemoveFromPush
        {
            get { return _removeFromPush; }
        }

        public ServerNameCheck ServerNameCheck
        {
            get { return _serverNameCheck; }
        }

        public string VersionRegistryKey
        {
            get { return _versionRegistryKey; }
        }

        /// <summary>
        /// The file supplies only the starting value; the setter can change it at runtime.
        /// </summary>
        public bool DatabaseMigrationBlock
        {
            get { return _databaseMigrationBlock; }
            set { _databaseMigrationBlock = value; }
        }

        /// <summary>
        /// Returns an empty document when the file does not exist, which Initialize(XmlDocument)
        /// treats as every element being absent; a file that exists but is not well-formed makes
        /// Load throw XmlException out of the constructor.
        /// </summary>
        private static XmlDocument LoadSourceFile(string stringResourceFileName)
        {
            var result = new XmlDocument();

            if (File.Exists(stringResourceFileName))
            {
                result.Load(stringResourceFileName);
            }

            return result;
        }

        /// <summary>
        /// Looks up each optional element under /bundleconfiguration separately, so element order
        /// in the file does not matter and any element may be left out. Once an element is present
        /// it must carry the attributes read from it, and every boolean attribute must be "true" or
        /// "false" in any letter case, or bool.Parse throws FormatException and construction fails.
        /// </summary>
        private void Initialize(XmlDocument xmlDoc)
        {
            XmlNode modeselectionnode = xmlDoc.SelectSingleNode("/bundleconfiguration/modeselection");
            if (modeselectionnode != null && modeselectionnode.Attributes != null)
            {
                // Example: <modeselection enabled="True"/> turns mode selection on, while
                // enabled="yes" throws FormatException.
                _modeSelectionEnabled = bool.Parse(modeselectionnode.Attributes["enabled"].Value);
            }

            XmlNode dbSelectionNode = xmlDoc.SelectSingleNode("/bundleconfiguration/databaseSelection");
            if (dbSelectionNode != null && dbSelectionNode.Attributes != null)
            {
                _databaseSelectionEnabled = bool.Parse(dbSelectionNode.Attributes["enabled"].Value);
            }

            XmlNode licenseblockzeilennode = xmlDoc.SelectSingleNode("/bundleconfiguration/lineBlocks");
            if (licenseblockzeilennode != null && licenseblockzeilennode.Attributes != null)
            {
                // lineBlocks defaults to true, so only enabled="false" changes anything here.
                _lineBlocksEnabled = bool.Parse(licenseblockzeilennode.Attributes["enabled"].Value);
            }

            XmlNode installserverOnlyNode = xmlDoc.SelectSingleNode("/bundleconfiguration/installServerOnly");
            if (installserverOnlyNode != null && installserverOnlyNode.Attributes != null)
            {
                // installServerOnly also defaults to true; its element only matters when it
                // disables the option.
                _installServerOnlyEnabled = bool.Parse(installserverOnlyNode.Attributes["enabled"].Value);
            }

            XmlNode restoreInstalldirNode = xmlDoc.SelectSingleNode("/bundleconfiguration/restoreInstallDir");
            if (restoreInstalldirNode != null && restoreInstalldirNode.Attributes != null)
            {
                _restoreInstallDirEnabled = bool.Parse(restoreInstalldirNode.Attributes["enabled"].Value);
            }

            // From here the flag elements read an attribute named value instead of enabled, for
            // example <blockclientserver value="true"/>.
            XmlNode blockclientserverNode = xmlDoc.SelectSingleNode("/bundleconfiguration/blockclientserver");
            if (blockclientserverNode != null && blockclientserverNode.Attributes != null)
            {
                _blockClientServer = bool.Parse(blockclientserverNode.Attributes["value"].Value);
            }

            XmlNode hidedatapathNode = xmlDoc.SelectSingleNode("/bundleconfiguration/hidedatapath");
            if (hidedatapathNode != null && hidedatapathNode.Attributes != null)
            {
                _hideDataPath = bool.Parse(hidedatapathNode.Attributes["value"].Value);
            }

            XmlNode hidePathSelectionNode = xmlDoc.SelectSingleNode("/bundleconfiguration/hidepathselection");
            if (hidePathSelectionNode != null && hidePathSelectionNode.Attributes != null)
            {
                _hidePathSelection = bool.Parse(hidePathSelectionNode.Attributes["value"].Value);
            }

            XmlNode hideinstallationhintsNode = xmlDoc.SelectSingleNode("/bundleconfiguration/hideinstallationhints");
            if (hideinstallationhintsNode != null && hideinstallationhintsNode.Attributes != null)
            {
                _hideInstallationHints = bool.Parse(hideinstallationhintsNode.Attributes["value"].Value);
            }

            XmlNode canstartprogramNode = xmlDoc.SelectSingleNode("/bundleconfiguration/canstartprogram");
            if (canstartprogramNode != null && canstartprogramNode.Attributes != null)
            {
                // canstartprogram defaults to true, so this element matters only when it sets
                // false.
                _canStartProgram = bool.Parse(canstartprogramNode.Attributes["value"].Value);
            }

            XmlNode dataRegistryKeyNode = xmlDoc.SelectSingleNode("/bundleconfiguration/dataregistrykey");
            if (dataRegistryKeyNode != null && dataRegistryKeyNode.Attributes != null)
            {
                // Only the client attribute of dataregistrykey is read.
                _dataPathRegistryKey = dataRegistryKeyNode.Attributes["client"].Value;
            }

            XmlNode explicitdatapathsNode = xmlDoc.SelectSingleNode("/bundleconfiguration/explicitdatapaths");
            if (explicitdatapathsNode != null)
            {
                // The XPath is absolute, so it is evaluated from the document root and not
                // relative to the node found above.
                XmlNodeList explicitdatapathNodes = explicitdatapathsNode.SelectNodes("/bundleconfiguration/explicitdatapaths/explicitdatapath");
                int length = explicitdatapathNodes.Count;
                // With zero entries neither list is created, so both properties stay null.
                if (length > 0)
                {
                    _dataPathExplicitPaths = new List<string>(length);
                    _dataPathExplicitKeyFiles = new List<string>(length);

                    foreach (XmlNode explicitdatapathNode in explicitdatapathNodes)
                    {
                        // Each explicitdatapath needs both path and keyfile; appending to both
                        // lists in the same pass keeps them aligned, so the second element's path
                        // and keyfile both end up at index 1.
                        _dataPathExplicitPaths.Add(explicitdatapathNode.Attributes["path"].Value);
                        _dataPathExplicitKeyFiles.Add(explicitdatapathNode.Attributes["keyfile"].Value);
                    }
                }
            }

            XmlNode sqldatabasesNode = xmlDoc.SelectSingleNode("/bundleconfiguration/sqldatabasenames");
            if (sqldatabasesNode != null)
            {
                XmlNodeList sqldatabasesNodes = sqldatabasesNode.SelectNodes("/bundleconfiguration/sqldatabasenames/database");
                int length = sqldatabasesNodes.Count;
                if (length > 0)
                {
                    _sqlDatabaseNames = new List<string>(length);

                    foreach (XmlNode sqldatabaseNode in sqldatabasesNodes)
                    {
                        // Names are kept in document order, and a repeated name is added again.
                        _sqlDatabaseNames.Add(sqldatabaseNode.Attributes["name"].Value);
                    }
                }
            }

            XmlNode installpathNode = xmlDoc.SelectSingleNode("/bundleconfiguration/installpath");
            if (installpathNode != null && installpathNode.Attributes != null)
            {
                // Once installpath exists, all three attributes are required.
                _installPathStdRegistryPath = installpathNode.Attributes["regpath"].Value;
                _installPathStdRegistryKey = installpathNode.Attributes["regkey"].Value;
                _installPathStdRegistryKeyFile = installpathNode.Attributes["keyfile"].Value;
            }

            XmlNode datapathNode = xmlDoc.SelectSingleNode("/bundleconfiguration/datapath");
            if (datapathNode != null && datapathNode.Attributes != null)
            {
                // Same rule for datapath: regpath, regkey and keyfile must all be present.
                _dataPathStdRegistryPath = datapathNode.Attributes["regpath"].Value;
                _dataPathStdRegistryKey = datapathNode.Attributes["regkey"].Value;
                _dataPathStdRegistryKeyFile = datapathNode.Attributes["keyfile"].Value;
            }

            XmlNode stdProgramRegKeyNode = xmlDoc.SelectSingleNode("/bundleconfiguration/stdprogramregkey");
            if (stdProgramRegKeyNode != null && stdProgramRegKeyNode.Attributes != null)
            {
                _versionRegistryKey = stdProgramRegKeyNode.Attributes["regkey"].Value;
            }

            // When nothing matches, the loop below runs zero times, so ScoutSettings.Instance is
            // read only if at least one application node exists.
            var applicationsWhichMustNotBeInstalled = xmlDoc.SelectNodes("/bundleconfiguration/mustnotbeinstalled/application");
            if (applicationsWhichMustNotBeInstalled != null)
            {
                foreach (var node in applicationsWhichMustNotBeInstalled)
                {
                    // Each block item looks up its Guid by its name attribute in the application
                    // GUID map from ScoutSettings.
                    ApplicationBlockItem applicationBlockItem = new ApplicationBlockItem((XmlNode) node, ScoutSettings.Instance.ApplicationGuids);
                    _applicationBlocks.Add(applicationBlockItem);
                }
            }

            var addonbaseprodnodes = xmlDoc.SelectNodes("/bundleconfiguration/addonbaseproducts/baseproduct");
            if (addonbaseprodnodes != null)
            {
                foreach (var node in addonbaseprodnodes)
                {
                    // Add-on base product bounds are parsed as System.Version, unlike the integer
                    // bounds of application blocks.
                    var item = new AddOnBaseProduct((XmlNode) node);
                    _addonBaseProducts.Add(item);
                }
            }

            XmlNodeList fairuseBitNodes = xmlDoc.SelectNodes("/bundleconfiguration/fairusebits/fairusebit");
            if (fairuseBitNodes != null)
            {
                foreach (var node in fairuseBitNodes)
                {
                    // Each fairusebit node becomes a FairuseBitBlockItem whose IsCheckOkay later
                    // tests a LicenseBits instance.
                    FairuseBitBlockItem fairuseBitBlockItem = new FairuseBitBlockItem((XmlNode) node);
                    _fairuseBitBlocks.Add(fairuseBitBlockItem);
                }
            }

            XmlNode startApplicationNode = xmlDoc.SelectSingleNode("/bundleconfiguration/startapplication");
            if (startApplicationNode != null && startApplicationNode.Attributes != null)
            {
                _startApplicationRegKey = startApplicationNode.Attributes["regkey"].Value;
            }

            XmlNodeList removeFromArpConditionNodes = xmlDoc.SelectNodes("/bundleconfiguration/removefromarp/condition");
            if (removeFromArpConditionNodes != null)
            {
                foreach (XmlNode removeFromArpConditionNode in removeFromArpConditionNodes)
                {
                    if (removeFromArpConditionNode.Attributes != null)
                    {
                        // The variable attribute becomes the key, so a repeated variable makes
                        // Dictionary.Add throw ArgumentException and stop construction.
                        _conditionsToRemoveFromArp.Add(removeFromArpConditionNode.Attributes["variable"].Value, removeFromArpConditionNode.Attributes["value"].Value);
                    }
                }
            }

            // Only the first package element is kept, even if the file contains several.
            XmlNode pushInformationNode = xmlDoc.SelectSingleNode("/bundleconfiguration/pushinformation/package");
            if (pushInformationNode != null)
            {
                _pushInfoNode = pushInformationNode;
            }

            XmlNodeList removeFromPushNodes= xmlDoc.SelectNodes("/bundleconfiguration/pushinformation/remove");
            if (removeFromPushNodes != null)
            {
                foreach (XmlNode removeFromPushNode in removeFromPushNodes)
                {
                    // Each remove element contributes its value attribute in document order;
                    // duplicates are kept.
                    _removeFromPush.Add(removeFromPushNode.Attributes["value"].Value);
                }
            }

            XmlNode servernamecheckNode = xmlDoc.SelectSingleNode("/bundleconfiguration/servernamecheck");
            if (servernamecheckNode != null)
            {
                // The whole servernamecheck node is handed to ServerNameCheck to interpret.
                _serverNameCheck = new ServerNameCheck(servernamecheckNode);
            }

            XmlNode includeRegintryDumpNode = xmlDoc.SelectSingleNode("/bundleconfiguration/includeRegistryDumpInFeedback");
            if (includeRegintryDumpNode != null && includeRegintryDumpNode.Attributes != null)
            {
                _includeRegistryDumpInFeedback = bool.Parse(includeRegintryDumpNode.Attributes["value"].Value);
            }

            XmlNode databaseMigrationNode = xmlDoc.SelectSingleNode("/bundleconfiguration/databaseMigrationBlock");
            if (databaseMigrationNode != null && databaseMigrationNode.Attributes != null)
            {
                // Sets the starting value of the runtime-settable DatabaseMigrationBlock flag.
                _databaseMigrationBlock = bool.Parse(databaseMigrationNode.Attributes["enabled"]?.Value);
            }
        }

    }
}
