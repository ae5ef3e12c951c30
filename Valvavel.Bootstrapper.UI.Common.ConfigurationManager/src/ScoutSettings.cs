/*
 * Loads installer requirement settings from scoutsettings.xml beside the executing assembly into
 * one lazily created shared instance. The constructor parses the document once. It fills the GUID
 * and display-name dictionaries first, then the MSI upgrade codes, and then the OS version,
 * hardware, product-line and .NET Framework checks. Each parser reads its own XPath section and
 * skips nodes that lack the attributes it needs. Product-line parsing depends on the line GUID
 * dictionary already being filled. A missing file yields an empty document, so every collection
 * stays empty rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public enum CrossBlockItemType
    {
        Application,
        Line
    }

    /// <summary>
    /// None is the fallback of GetScoutTypeByName, and FairuseAdminRights has no text mapping
    /// there, so it cannot come from that method.
    /// </summary>
    public enum ScoutType
    {
        None,
        Block,
        Warn,
        OSLandingPage,
        MessageOnly,
        FairuseAdminRights
    }

    public class ScoutSettings
    {
        /// <summary>
        /// Resolved once from the assembly's own location, not from the working directory, so the
        /// file must sit next to this DLL.
        /// </summary>
        private static readonly string _configFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "scoutsettings.xml");

        private static ScoutSettings _instance;

        /// <summary>
        /// The first access runs the full parse, and later accesses return that same object, so
        /// edits to the file after that are not seen. If parsing throws, _instance stays null and
        /// the next access tries again.
        /// </summary>
        public static ScoutSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScoutSettings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Filled in document order, and each child element adds at most one entry because the name
        /// tests are mutually exclusive.
        /// </summary>
        private readonly Collection<HardwareCheckItem> _hardwareChecks = new Collection<HardwareCheckItem>();
        public Collection<HardwareCheckItem> HardwareChecks { get { return _hardwareChecks; } }
        
		private readonly Collection<string> _clientMsiUpgradeCodes = new Collection<string>();
		public Collection<string> ClientMsiUpgradeCodes { get { return _clientMsiUpgradeCodes; } }

        private readonly Collection<NetFrameworkCheck> _netFrameworkChecks = new Collection<NetFrameworkCheck>();
        public Collection<NetFrameworkCheck> NetFrameworkChecks { get { return _netFrameworkChecks; } }

        /// <summary>
        /// Workstation and server checks share this collection in the order their parsers run:
        /// workstation minimum required, minimum recommended and maximum recommended, then the same
        /// three for server.
        /// </summary>
        private readonly Collection<OSVersionCheck> _osVersionkChecks = new Collection<OSVersionCheck>();
        public Collection<OSVersionCheck> OSVersionChecks { get { return _osVersionkChecks; } }

        /// <summary>
        /// Line is a struct, so keys compare by field values. Two line elements with the same name,
        /// text and GUID collide, and Add throws.
        /// </summary>
        private readonly Dictionary<Line, List<LineBlockItem>> _lineBlocks = new Dictionary<Line, List<LineBlockItem>>(); 
        public Dictionary<Line, List<LineBlockItem>> LineBlocks { get { return _lineBlocks; } }
        
        /// <summary>
        /// Filled from applicationguids, and a duplicate name makes Add throw and aborts loading.
        /// </summary>
        private readonly Dictionary<string, Guid> _applicationGuids = new Dictionary<string, Guid>();
        public Dictionary<string, Guid> ApplicationGuids {  get { return _applicationGuids; } }

        /// <summary>
        /// Only lines named here get entries in LineBlocks, and the dictionary is also handed to
        /// each LineBlockItem.
        /// </summary>
        private readonly Dictionary<string, Guid> _lineGuids = new Dictionary<string, Guid>();
        public Dictionary<string, Guid> LineGuids {  get { return _lineGuids; } }

        private readonly Dictionary<string, string> _applicationDisplayNames = new Dictionary<string, string>();
        public Dictionary<string, string> ApplicationDisplayNames { get { return _applicationDisplayNames; } }

        private ScoutSettings()
        {
            Initialize();
        }

        /// <summary>
        /// GetLineGuids must run before GetLineBlocks, since line blocks are kept only for names
        /// already in _lineGuids, and moving it later would leave LineBlocks empty. Any exception
        /// here propagates out of the constructor and from Instance.
        /// </summary>
        private void Initialize()
        {
            var doc = LoadSourceFile(_configFileName);
            GetApplicationGuids(doc);
            GetLineGuids(doc);
            GetApplicationDisplayNames(doc);
			
       		GetClientMsiUpgradeCodes(doc);
			
            GetWorkstationOSVersionChecks(doc);
            GetServerOSVersionChecks(doc);
            GetHardwareChecks(doc);
            
            GetLineBlocks(doc);
            GetNetFrameworkChecks(doc);
        }

        /// <summary>
        /// A missing file gives an empty XmlDocument, on which the section queries find nothing. A
        /// file that exists but is malformed makes Load throw XmlException.
        /// </summary>
        private static XmlDocument LoadSourceFile(string stringResourceFileName)
        {
            var xmlDoc = new XmlDocument();
            if (File.Exists(stringResourceFileName))
            {
                xmlDoc.Load(stringResourceFileName);
            }
            return xmlDoc;
        }

        private void GetWorkstationOSVersionChecks(XmlDocument xmlDoc)
        {
            // This node only gates the lookups below, which use absolute paths from the document
            // root rather than paths relative to it.
            var requirements = xmlDoc.SelectSingleNode("/settings/requirements/osversionrequirements");

            if (requirements != null)
            {
                var minimumRequiredWorkstation =
                    requirements.SelectSingleNode("/settings/requirements/osversionrequirements/minimumrequiredworkstation");

                // Attributes is null only for non-element nodes, so an element with no attributes
                // at all still reaches the check constructor.
                if (minimumRequiredWorkstation != null && minimumRequiredWorkstation.Attributes != null)
                {
                    _osVersionkChecks.Add(new WorkstationOSVersionMinRequiredCheck(minimumRequiredWorkstation));
                }

                var minimumRecommendedWorkstation = requirements.SelectSingleNode("/settings/requirements/osversionrequirements/minimumrecommendedworkstation");

                if (minimumRecommendedWorkstation != null && minimumRecommendedWorkstation.Attributes != null)
                {
                    _osVersionkChecks.Add(new WorkstationOSVersionMinRecommendedCheck(minimumRecommendedWorkstation));
                }

                var maximumRecommended =
                    requirements.SelectSingleNode("/settings/requirements/osversionrequirements/maximumrecommendedworkstation");

                if (maximumRecommended != null && maximumRecommended.Attributes != null)
                {
                    _osVersionkChecks.Add(new WorkstationOSVersionMaxRecommendedCheck(maximumRecommended));
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the workstation parser, using the server element names.
        /// </summary>
        private void GetServerOSVersionChecks(XmlDocument xmlDoc)
        {
            var requirements = xmlDoc.SelectSingleNode("/settings/requirements/osversionrequirements");

            if (requirements != null)
            {
                var minimumRequiredServer =
                    requirements.SelectSingleNode("/settings/requirements/osversionrequirements/minimumrequiredserver");

                if (minimumRequiredServer != null && minimumRequiredServer.Attributes != null)
                {
                    _osVersionkChecks.Add(new ServerOSVersionMinRequiredCheck(minimumRequiredServer));
                }

                var minimumRecommendedServer = requirements.SelectSingleNode("/settings/requirements/osversionrequirements/minimumrecommendedserver");

                if (minimumRecommendedServer != null && minimumRecommendedServer.Attributes != null)
                {
                    _osVersionkChecks.Add(new ServerOSVersionMinRecommendedCheck(minimumRecommendedServer));
                }

                var maximumRecommended =
                    requirements.SelectSingleNode("/settings/requirements/osversionrequirements/maximumrecommendedserver");

                if (maximumRecommended != null && maximumRecommended.Attributes != null)
                {
                    _osVersionkChecks.Add(new ServerOSVersionMaxRecommendedCheck(maximumRecommended));
                }
            }
        }

        /// <summary>
        /// Each child of hardwarerequirements is matched by name with an ordinal, case-insensitive
        /// comparison, so MinimumRAM matches minimumram. Text and comment nodes have null
        /// Attributes and are skipped, and unknown element names are ignored.
        /// </summary>
        private void GetHardwareChecks(XmlDocument xmlDoc)
        {
            var requirements = xmlDoc.SelectSingleNode("/settings/requirements/hardwarerequirements");
            if (requirements != null)
            {
                foreach (XmlNode requirement in requirements.ChildNodes)
                {
                    if (requirement.Attributes == null)
                        continue;

                    // The three RAM element names all produce a RamHardwareCheck, and telling them
                    // apart is left to that class, which receives the node.
                    if (String.Compare(requirement.Name, "minimumram", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _hardwareChecks.Add(new RamHardwareCheck(requirement));
                    }

					        if (String.Compare(requirement.Name, "minimumramstd", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _hardwareChecks.Add(new RamHardwareCheck(requirement));
                    }

					        if (String.Compare(requirement.Name, "minimumrampro", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _hardwareChecks.Add(new RamHardwareCheck(requirement));
                    }

                    if (String.Compare(requirement.Name, "minimumscreenresolution", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _hardwareChecks.Add(new ScreenResolutionHardwareCheck(requirement));
                    }
                }
            }
        }

        private void GetNetFrameworkChecks(XmlDocument xmlDoc)
        {
            // Only minimumrequired and minimumrecommended are read, and at most one of each is
            // added, since SelectSingleNode returns the first match.
            var requirements = xmlDoc.SelectSingleNode("/settings/requirements/netframeworkrequirements");
            if (requirements != null)
            {
                var minimumRequired = requirements.SelectSingleNode("/settings/requirements/netframeworkrequirements/minimumrequired");

                if (minimumRequired != null && minimumRequired.Attributes != null)
                {
                    _netFrameworkChecks.Add(new NetFrameworkMinRequiredCheck(minimumRequired));
                }

                var minimumRecommended = requirements.SelectSingleNode("/settings/requirements/netframeworkrequirements/minimumrecommended");

                if (minimumRecommended != null && minimumRecommended.Attributes != null)
                {
                    _netFrameworkChecks.Add(new NetFrameworkMinRecomendedCheck(minimumRecommended));
                }
            }
        }

        private void GetLineBlocks(XmlDocument xmlDoc)
        {
            // Each line element needs name and text attributes and a name present in _lineGuids,
            // or it is skipped silently.
            var lineNodes = xmlDoc.SelectNodes("/settings/requirements/productlines/line");
            if (lineNodes != null)
            {
                foreach (XmlNode lineNode in lineNodes)
                {
                    if (lineNode.Attributes != null)
                    {
                        var lineName = lineNode.Attributes["name"];
                        var lineText = lineNode.Attributes["text"];

                        if (lineName == null || lineText == null)
                            continue;

                        if (!_lineGuids.ContainsKey(lineName.Value))
                            continue;
                        
                        var guid = _lineGuids[lineName.Value];

                        var line = new Line {Name = lineName.Value, DisplayText = lineText.Value, LineGuid = guid};

                        // Reads the children of the line element's first child, and each child
                        // node, whatever its type, becomes a LineBlockItem given the line GUID
                        // dictionary for lookups. A line element with no child nodes leaves
                        // FirstChild null, and this line then throws.
                        var blocks = lineNode.FirstChild.ChildNodes.Cast<XmlNode>().Select(lineNode1 => new LineBlockItem(lineNode1, _lineGuids)).ToList();
                        
                        _lineBlocks.Add(line, blocks);
                    }
                }
            }
        }

        private void GetApplicationGuids(XmlDocument xmlDoc)
        {
            var appNodes = xmlDoc.SelectNodes("/settings/applicationguids/application");
            if (appNodes != null)
            {
                foreach (XmlNode appNode in appNodes)
                {
                    if (appNode.Attributes != null)
                    {
                        var name = appNode.Attributes["name"];
                        var guid = appNode.Attributes["guid"];
                        if (name != null && guid != null)
                        {
                            // Guid.Parse throws FormatException for malformed text, and Add throws
                            // on a repeated name. Either one stops the whole load.
                            _applicationGuids.Add(name.Value, Guid.Parse(guid.Value));
                        }
                    }
                }
            }
        }

        private void GetLineGuids(XmlDocument xmlDoc)
        {
            var appNodes = xmlDoc.SelectNodes("/settings/lineguids/line");
            if (appNodes != null)
            {
                foreach (XmlNode appNode in appNodes)
                {
                    if (appNode.Attributes != null)
                    {
                        var name = appNode.Attributes["name"];
                        var guid = appNode.Attributes["guid"];
                        if (name != null && guid != null)
                        {
                            // The same rules apply as for application GUIDs: a malformed GUID or a
                            // repeated line name aborts loading.
                            _lineGuids.Add(name.Value, Guid.Parse(guid.Value));
                        }
                    }
                }
            }
        }

        private void GetApplicationDisplayNames(XmlDocument xmlDoc)
        {
            var appNodes = xmlDoc.SelectNodes("/settings/applicationnames/application");
            if (appNodes != null)
            {
                foreach (XmlNode appNode in appNodes)
                {
                    if (appNode.Attributes != null)
                    {
                        var name = appNode.Attributes["name"];
                        var displayName = appNode.Attributes["displayname"];
                        if (name != null && displayName != null)
                        {
                            // Display text is stored exactly as written, and a repeated
                            // application name makes Add throw.
                            _applicationDisplayNames.Add(name.Value, displayName.Value);
                        }
                    }
                }
            }
        }

        private void GetClientMsiUpgradeCodes(XmlDocument xmlDoc)
        {
            var upgradeNodes = xmlDoc.SelectNodes("/settings/clientmsiupgradecodes/upgrade");
            if (upgradeNodes != null)
            {
                foreach (XmlNode node in upgradeNodes)
                {
                    if (node.Attributes != null)
                    {
                        var upgradeCode = node.Attributes["upgradecode"];
                        if (upgradeCode != null)
                        {
                            // Codes are kept as raw strings in document order with no format
                            // check, and duplicates are kept because Collection allows them.
                            _clientMsiUpgradeCodes.Add(upgradeCode.Value);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Lowercases the name with the current culture, then maps known words. For example, Warn
        /// becomes warn and returns Warn, BlockBreak and Block both return Block, and null, empty
        /// or unknown text such as fairuseadminrights returns None.
        /// </summary>
        public static ScoutType GetScoutTypeByName(string typeName)
        {
            if (!String.IsNullOrEmpty(typeName))
            {
                switch (typeName.ToLower(CultureInfo.CurrentCulture))
                {
                    case "block":
                        return ScoutType.Block;
                    case "blockbreak":
                        return ScoutType.Block;
                    case "warn":
                        return ScoutType.Warn;
                    case "oslandingpage":
                        return ScoutType.OSLandingPage;
                    case "messageonly":
                        return ScoutType.MessageOnly;
                }
            }
            return ScoutType.None;
        }

    }

    /// <summary>
    /// A value type used as the LineBlocks key, holding only what GetLineBlocks copies from a line
    /// element and its GUID.
    /// </summary>
    public struct Line
    {
        public string Name { get; set; }
        public string DisplayText { get; set; }
        public Guid LineGuid { get; set; }
    }
}
