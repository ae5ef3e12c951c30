/*
 * Shared helpers for an installation service. PathHelper resolves and caches folder paths and
 * loggers, keeps a few values in an XML settings file under the common application data folder,
 * and adjusts some registry values. The other types read and write XML lists, check for running
 * processes and carry installation events. Settings go through ClientSettingsFile, which checks or
 * deletes the file on first access. WriteValueToClientSettingsFile and the Initialize* readers
 * then open it through TryOpenFile, so sharing and lock violations are retried. Port numbers and
 * the host name type are read lazily into static fields and kept there. XmlHelper and
 * HistoryItemList fall back to empty objects when a file is missing, empty or cannot be
 * deserialized.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using Directory = System.IO.Directory;
using File = System.IO.File;
using TextReader = System.IO.TextReader;
using Microsoft.Deployment.WindowsInstaller;
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    public sealed class PathHelper
    {
        /// <summary>
        /// Class logger, used where the named netsetup or feedback loggers are not available or not
        /// suitable, such as when resolving those loggers fails.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Name of the document element of the settings file. Readers and writers locate nodes
        /// below it, and ClientSettingsFile deletes a file that lacks it.
        /// </summary>
        private const string RootNode = "root";
        private static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Cached result of EnvironmentFolderService.GetNetSetupFolder. It stays empty, and is
        /// queried again on each access, for as long as that call returns an empty value.
        /// </summary>
        private static string _netsetupFolder;

        public static string CommonAppDataTallatix { get; } = Path.Combine(CommonAppData, "Tallatix");
        public static string LocalLogFolder { get; } = Path.Combine(CommonAppDataTallatix, "InstallationService");
        public static string LocalMsiLogFolder { get; } = Path.Combine(LocalLogFolder, "MsiLog");
        /// <summary>
        /// Cached log folder path, filled on the first NetsetupLogFolder access.
        /// </summary>
        private static string _logFolder;
        /// <summary>
        /// Both named loggers are resolved once and then reused. A null logger cached here is never
        /// replaced, so a configuration that adds the target later is not picked up.
        /// </summary>
        private static NLog.Logger _feedbackLogger = null;
        private static NLog.Logger _netSetupLogger = null;
        /// <summary>
        /// Cached settings file path. Once set, the file is no longer checked on later accesses.
        /// </summary>
        private static string _clientSettingsFile;
        /// <summary>
        /// Empty or null means "not read yet". Because a missing value is read back as an empty
        /// string, it is looked up again on every access.
        /// </summary>
        private static string? _lastHostNameType;
        /// <summary>
        /// -1 marks a port that has not been read yet. A missing or unreadable port is read back as
        /// 0 and cached, so the file is not reread until ResetPortNumbers or the setter changes the
        /// field.
        /// </summary>
        private static int _lastClientPortNumber = -1;
        private static int _lastServerPortNumber = -1;
        private static int _lastREPortNumber = -1;

        public static int LastClientPortNumber
        {
            // The first access reads the "clientportnumber" attribute of the port element; later
            // accesses return the cached value.
            get { return _lastClientPortNumber == -1 ? (_lastClientPortNumber = InitializeLastPortNumber(server: false)) : _lastClientPortNumber; }
        }

        public static int LastServerPortNumber
        {
            // Same lazy pattern as the client port, but reads "serverportnumber".
            get { return _lastServerPortNumber == -1 ? (_lastServerPortNumber = InitializeLastPortNumber(server: true)) : _lastServerPortNumber; }
        }

        public static string LastHostNameType
        {
            get { return string.IsNullOrEmpty(_lastHostNameType) ? (_lastHostNameType = InitializeHostNameType()) : _lastHostNameType; }
        }

        public static int LastREPortNumber
        {
            // Read from the settings file where ServiceHostTcpBinding writes the port it serves on.
            get { return _lastREPortNumber == -1 ? (_lastREPortNumber = InitializeLastPortNumber(server: false, isREServiceHost: true)) : _lastREPortNumber; }
            // Lets the caller record a port directly, skipping the file read on the next get.
            set { _lastREPortNumber = value; }
        }

        /// <summary>
        /// Forgets the port numbers read so far; the next access reads the settings file again.
        /// </summary>
        public static void ResetPortNumbers()
        {
            // Only the client and server ports are cleared. The RE port and the host name type
            // keep their cached values.
            _lastClientPortNumber = -1;
            _lastServerPortNumber = -1;
        }

        /// <summary>
        /// Writes a line to the service log (the netsetup logger).
        /// </summary>
        public static void WriteToLog(string message)
        {
            NetsetupLogger.Info(message);
        }

        /// <summary>
        /// Maps (company name, client/server flag) to an updates folder. It is built when the type
        /// is initialized and rebuilt by NetSetupFolder once a NetSetup folder becomes known.
        /// </summary>
        private static Dictionary<KeyValuePair<string, bool>, string> _updateFolders = InitializeUpdateFolders();
        public static string UpdatesFolderDefault()
        {
            return UpdatesFolder("tallatix", false);
        }

        public static string UpdatesFolderTallatixPro()
        {
            return UpdatesFolder("tallatix", true);
        }

        public static string UpdatesFolder(string companyName, bool isClientServerProduct)
        {
            string? updatepath;
            // A key that is absent leaves updatepath at the empty string, which the check below
            // then replaces with the default folder.
            updatepath = _updateFolders.TryGetValue(new KeyValuePair<string, bool>(companyName, isClientServerProduct), out updatepath) ? updatepath : string.Empty;
            if (string.IsNullOrEmpty(updatepath))
            {
                // This relies on ("tallatix", false) being present; if it were missing this would
                // recurse without end.
                updatepath = UpdatesFolderDefault();
                // For example, UpdatesFolder("tallatix", true) before any NetSetup folder is known
                // has no entry, so it returns the default folder and logs this line.
                NetsetupLogger.Debug("updatesfolder is invalid " + companyName + " " + isClientServerProduct);
            }

            return updatepath;
        }


        public static NLog.Logger FeedbackLogger
        {
            get
            {
                try
                {
                    if (_feedbackLogger == null)
                    {
                        // Looks for a configured target named "feedback". If the configuration has
                        // none, a null logger is cached so callers can log without checks.
                        if (!LogManager.Configuration.ConfiguredNamedTargets.Any(t => t.Name.Equals("feedback")))
                        {
                            Logger.Error("Can't find feedback logger");
                            _feedbackLogger = LogManager.CreateNullLogger();
                        }
                        else
                            _feedbackLogger = LogManager.GetLogger("feedback");
                    }
                    return _feedbackLogger;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    // A failure during lookup, for example when no configuration is loaded, also
                    // leaves a null logger in place, so the getter itself never throws.
                    _feedbackLogger = LogManager.CreateNullLogger();
                    return _feedbackLogger;
                }
            }
        }

        public static NLog.Logger NetsetupLogger
        {
            get
            {
                try
                {

                    if (_netSetupLogger == null)
                    {
                        // Same lookup as FeedbackLogger, for the "netsetup" target that WriteToLog
                        // and most helpers write to.
                        if (!LogManager.Configuration.ConfiguredNamedTargets.Any(t => t.Name.Equals("netsetup")))
                        {
                            Logger.Error("Can't find netsetup logger");
                            _netSetupLogger = LogManager.CreateNullLogger();
                        }
                        else
                            _netSetupLogger = LogManager.GetLogger("netsetup");
                    }
                    return _netSetupLogger;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    _netSetupLogger = LogManager.CreateNullLogger();
                    return _netSetupLogger;
                }
            }
        }

        public static IList<String> UpdatesFolderList()
        {
            IList<String> list = new List<String>();
            // Returns the folder paths only, in the dictionary's enumeration order, including the
            // client/server entry when present.
            _updateFolders.ToList().ForEach(i => list.Add(i.Value));
            return list;
        }

        public static string ClientSettingsFile
        {
            get
            {
                if (string.IsNullOrEmpty(_clientSettingsFile))
                {
                    // The path is stored before the file is checked. If Load throws something
                    // other than XmlException, the exception leaves the getter, and later accesses
                    // return the path without checking again.
                    _clientSettingsFile = Path.Combine(CommonAppDataTallatix, "InstallationService.xml");
                    if (File.Exists(_clientSettingsFile))
                    {
                        try
                        {
                            var doc = new XmlDocument();
                            doc.Load(_clientSettingsFile);
                            // A file that parses but lacks the root element is treated like
                            // malformed XML, so the catch below deletes it too.
                            if (doc.SelectSingleNode($"/{RootNode}") == null)
                                throw new XmlException("invalid rootnode");
                        }
                        catch (XmlException)
                        {
                            try
                            {
                                // Removing an unusable file lets WriteValueToClientSettingsFile
                                // and AddFirewallsToXml rebuild it from scratch. Deletion errors
                                // are swallowed, and the path is still returned.
                                File.Delete(_clientSettingsFile);
                            }
                            catch
                            {
                                // ignored
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // With no settings file yet, only the parent folder is created, so
                            // later writers can create the file there.
                            Directory.CreateDirectory(CommonAppDataTallatix);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, "UpdatesFolder " + CommonAppDataTallatix);
                        }
                    }
                }
                return _clientSettingsFile;
            }
        }

        public static string NetsetupLogFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_logFolder))
                {
                    // Prefers the NetSetup folder and falls back to the common Tallatix folder;
                    // either way "InstallationService" is appended.
                    _logFolder = NetSetupFolder;
                    if (string.IsNullOrEmpty(_logFolder))
                        _logFolder = CommonAppDataTallatix;
                    _logFolder = Path.Combine(_logFolder, "InstallationService");
                    if (!Directory.Exists(_logFolder))
                    {
                        try
                        {
                            Directory.CreateDirectory(_logFolder);
                        }
                        catch (Exception ex)
                        {
                            // A failure to create the folder is only logged; the path is still
                            // cached and returned.
                            Logger.Error("UnauthorizedAccessException NetsetupLogFolder " + ex);
                        }
                    }
                }
                return _logFolder;
            }
        }

        public static string NetSetupFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_netsetupFolder))
                {
                    // Inside this branch the cached value is empty, so the comparison holds
                    // whenever the service returns a non-empty folder. The map is then rebuilt so
                    // that it gains the ("tallatix", true) entry.
                    if (!string.IsNullOrEmpty(EnvironmentFolderService.GetNetSetupFolder()) && !string.Equals(_netsetupFolder, EnvironmentFolderService.GetNetSetupFolder(), StringComparison.OrdinalIgnoreCase))
                    {
                        _updateFolders = InitializeUpdateFolders();
                    }

                    _netsetupFolder = EnvironmentFolderService.GetNetSetupFolder();
                    Logger.Info($"Setting NetSetupFolder to '{_netsetupFolder}'");
                }
                return _netsetupFolder;
            }
        }

        private PathHelper() { }

        /// <summary>
        /// Builds the attribute name used on the port element. For example, (server: true,
        /// isREServiceHost: true) gives "reserverportnumber", and (false, false) gives
        /// "clientportnumber".
        /// </summary>
        public static string GetPortAttribute(bool server, bool isREServiceHost)
        {
            return $"{(isREServiceHost ? "re" : "")}{(server ? "serverportnumber" : "clientportnumber")}";
        }

        public static void WritePortNumberToFile(int portNumber, bool server, bool isREServiceHost)
        {
            string attributeKey = GetPortAttribute(server, isREServiceHost);
            // The port is stored as an invariant-culture string in an attribute of the "port"
            // element. Cached Last*PortNumber values are not refreshed by this write.
            WriteValueToClientSettingsFile(RootNode, "port", attributeKey, portNumber.ToString(CultureInfo.InvariantCulture));
        }

        public static void WritePortNumberToFile(int portNumber, bool server)
        {
            WritePortNumberToFile(portNumber, server, false);
        }

        public static void WriteHostNameTypeToFile(string hostNameType)
        {
            WriteValueToClientSettingsFile(RootNode, "hostnametype", "hostnametype", hostNameType);
        }

        public static void WriteFirewallSettings(string name)
        {
            // Collects the firewalls, logs them, and then replaces the firewalls section of the
            // settings file with this list.
            Collection<Firewall> firewallList = ManagementAdapter.DetermineFirewalls();
            WriteFirewallToLog(name, firewallList);
            WriteFirewallToXml(firewallList);
        }

        public static string ConvertProductId(string productId)
        {
            // produkt ids werden mit sonderzeichen übergeben
            productId = Regex.Replace(productId, "[^a-z0-9]", "", RegexOptions.IgnoreCase);
            // Strips every non-alphanumeric character and keeps the first five that remain. For
            // example, "ab-12.c3d" becomes "ab12c3d" and then "ab12c"; anything shorter than five
            // characters gives an empty string.
            return productId.Length < 5 ? string.Empty : productId.Substring(0, 5);
        }

        public static FileStream GetTemporaryExclusiveFileStream(string fileName)
        {
            int tryCounter = 0;
            while (true)
            {
                try
                {
                    // The lock file sits beside the target with a ".lck" extension; for example,
                    // C:\x\settings.xml uses C:\x\settings.lck.
                    string temporaryFileName = Path.ChangeExtension(fileName, "lck");
                    string? directoryName = Path.GetDirectoryName(temporaryFileName);
                    if (string.IsNullOrEmpty(directoryName)) 
                    {
                        // Not an IOException, so it is not retried and goes straight to the
                        // caller.
                        throw new ArgumentException("The file name does not contain a valid directory information", fileName);
                    }

                    Directory.CreateDirectory(directoryName);

                    // Create file and open it exclusive
                    return new FileStream(temporaryFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 128, FileOptions.DeleteOnClose);
                }
                catch (IOException ex)
                {
                    // The low 16 bits of the HRESULT hold the Win32 error code. For example,
                    // 0x80070020 masks to 0x20, which is 32.
                    int errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                    // ERROR_SHARING_VIOLATION - 0x20 - 32 (ERROR_SHARING_VIOLATION)
                    // ERROR_LOCK_VIOLATION - 0x21 - 33 
                    if (tryCounter >= 5)
                        throw;
                    // The check happens before the counter is incremented, so there are up to six
                    // attempts. Only sharing and lock violations wait one second first; other IO
                    // errors are retried at once.
                    if ((errorCode == 32) || (errorCode == 33))
                    {
                        Thread.Sleep(1000);
                    }
                }
                tryCounter++;
            }
        }

        public static T TryOpenFile<T>(string fileName)
        {
            int tryCounter = 0;
            while (true)
            {
                try
                {
                    // Builds T through its constructor that takes a path, such as StreamReader or
                    // StreamWriter; a StreamWriter created this way overwrites the file.
                    return (T)Activator.CreateInstance(typeof(T), fileName);
                }
                catch (Exception ex)
                {
                    // Activator wraps constructor exceptions, so the IOException is found as the
                    // inner exception. Any other failure is rethrown, and callers see the wrapping
                    // exception.
                    if (ex.InnerException is not IOException innerException)
                        throw;
                    int errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(innerException) & ((1 << 16) - 1);
                    // ERROR_SHARING_VIOLATION - 0x20 - 32 (ERROR_SHARING_VIOLATION)
                    // ERROR_LOCK_VIOLATION - 0x21 - 33 
                    if (tryCounter >= 50)
                        throw;
                    // Up to 51 attempts in all. Only sharing and lock violations pause for 100 ms;
                    // other IO errors are retried immediately.
                    if ((errorCode == 32) || (errorCode == 33))
                    {
                        Thread.Sleep(100);
                    }
                }
                tryCounter++;
            }

        }

        public static void FixSystemAppData()
        {
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    // Opens the current user's shell folder key for writing, through the 32-bit
                    // registry view.
                    RegistryKey? accountKey = localKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", true);
                    if (accountKey != null)
                    {
                        string appData = (string)accountKey.GetValue("AppData", string.Empty);
                        // The stored value is compared, unexpanded and ignoring case, with the
                        // default for this OS version.
                        if (!string.Equals(appData, SystemAppDataDefaultValue(), StringComparison.OrdinalIgnoreCase))
                        {
                            NetsetupLogger.Info(string.Format(CultureInfo.InvariantCulture, "LocalSystemAccount/%appdata% has nondefault value: {0}", appData));
                            // The value is replaced only when it differs from the default and the
                            // folder it expands to does not exist. The old value is first saved
                            // under AppData_backup_lx, which overwrites any earlier backup.
                            if (!Directory.Exists(Environment.ExpandEnvironmentVariables(appData)))
                            {
                                NetsetupLogger.Warn(string.Format(CultureInfo.InvariantCulture, "LocalSystemAccount/%appdata% no access, change oldvalue: {0} newvalue {1}", appData, SystemAppDataDefaultValue()));
                                accountKey.SetValue("AppData_backup_lx", appData, RegistryValueKind.ExpandString);
                                accountKey.SetValue("AppData", SystemAppDataDefaultValue(), RegistryValueKind.ExpandString);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static void FixSystemAppDataUndo()
        {
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    RegistryKey? accountKey = localKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", true);
                    if (accountKey != null)
                    {
                        // The restore happens only when a backup exists. The backup is removed
                        // afterwards, so running the undo twice does nothing the second time.
                        string appData = (string)accountKey.GetValue("AppData_backup_lx", string.Empty);
                        if (!string.IsNullOrEmpty(appData))
                        {
                            NetsetupLogger.Info(string.Format(CultureInfo.InvariantCulture, "restore LocalSystemAccount/%appdata%: {0}", appData));
                            accountKey.SetValue("AppData", appData, RegistryValueKind.ExpandString);
                            accountKey.DeleteValue("AppData_backup_lx");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public static void FixSecurityPolicy()
        {
            // The change is skipped when IsVetoFixSecurityPolicy finds NetworkShareAccess set to
            // "0".
            if (IsVetoFixSecurityPolicy())
                return;

            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey? lsaKey = localKey.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true))
                    {
                        // If the value is absent, GetValue returns null and the int cast throws.
                        // The catch below logs that, and the value is not created.
                        if (lsaKey != null && (int)lsaKey.GetValue("everyoneincludesanonymous") != 1)
                        {
                            lsaKey.SetValue("everyoneincludesanonymous", 1);
                            NetsetupLogger.Info("FixSecurityPolicy");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private static bool IsVetoFixSecurityPolicy()
        {
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey? updateServiceKey = localKey.OpenSubKey(@"software\tallatix\UpdateService", false))
                    {
                        // The value is cast to string, so a non-string registry value throws here
                        // and is logged as a warning, which counts as no veto.
                        if (updateServiceKey != null && string.Equals((string)updateServiceKey.GetValue("NetworkShareAccess"), "0", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }

            return false;
        }

        public static void CheckServerPathAvailable(string fileName)
        {
            // Ensures the folder exists. When the file is missing, creating an empty one proves
            // write access; File.Create throws otherwise. An existing file is left untouched, so
            // in that case nothing is checked.
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
            if (!new FileInfo(fileName).Exists)
            // check for write access
            {
                using (File.Create(fileName))
                {
                }
            }
        }

        private static string SystemAppDataDefaultValue()
        {
            OperatingSystem os = Environment.OSVersion;
            // Windows NT version 6 and later use AppData\Roaming; older versions use "Application
            // Data".
            if (!(os.Platform == PlatformID.Win32NT && os.Version.Major >= 6))
                return "%USERPROFILE%\\Application Data";
            return "%USERPROFILE%\\AppData\\Roaming";
        }

        private static void WriteFirewallToXml(Collection<Firewall> firewallList)
        {
            // Removing the old section first and then appending a new one keeps a single firewalls
            // element. Each step loads and saves the file on its own.
            ClearFirewallSectionInXml();
            AddFirewallsToXml(firewallList);
        }

        private static void WriteFirewallToLog(string name, IEnumerable<Firewall> firewallList)
        {
            // Writes one block per call: a timestamp and name header, one indented line per
            // firewall, then blank lines as a separator.
            var logString = $"{DateTime.Now.ToString(CultureInfo.CurrentCulture)} {name}: FirewallSettings:\r\n";
            logString = firewallList.Aggregate(logString, (current, firewall) => current + ("    DisplayName: " + firewall.DisplayName + " ProductState: " + firewall.ProductState + "\r\n"));
            logString += "\r\n\r\n";
            NetsetupLogger.Info(logString);
        }

        private static void ClearFirewallSectionInXml()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(ClientSettingsFile))
            {
                using (StreamReader streamReader = TryOpenFile<StreamReader>(ClientSettingsFile))
                {
                    doc.Load(streamReader);
                }

                XPathNavigator navigator = doc.CreateNavigator();
                // Only the first firewalls element found anywhere in the document is removed. The
                // file is rewritten only when such an element exists.
                XPathExpression expression = navigator.Compile("//firewalls");
                XPathNavigator fireWallRoot = navigator.SelectSingleNode(expression);
                if (fireWallRoot != null)
                {
                    fireWallRoot.DeleteSelf();
                    using (StreamWriter streamWriter = TryOpenFile<StreamWriter>(ClientSettingsFile))
                    {
                        doc.Save(streamWriter);
                    }
                }
            }
        }

        private static void AddFirewallsToXml(IEnumerable<Firewall> firewalls)
        {
            XmlDocument doc = new XmlDocument();
            // When the settings file is missing, it is first created with an empty root element so
            // that the load below and the append under the root have something to work on.
            if (!File.Exists(ClientSettingsFile))
            {
                XmlNode rootNode = doc.CreateElement(RootNode);
                doc.AppendChild(rootNode);
                using (StreamWriter streamWriter = TryOpenFile<StreamWriter>(ClientSettingsFile))
                {
                    doc.Save(streamWriter);
                }
            }

            using (StreamReader streamReader = TryOpenFile<StreamReader>(ClientSettingsFile))
            {
                doc.Load(streamReader);
            }

            XmlNode firewallRootNode = doc.CreateElement("firewalls");

            foreach (Firewall firewall in firewalls)
            {
                XmlNode node = doc.CreateElement("firewall");
                XmlAttribute displayNameAttribute = doc.CreateAttribute("displayname");
                // Display name and product state are stored lower-cased.
                displayNameAttribute.InnerText = firewall.DisplayName.ToLowerInvariant();
                XmlAttribute enabledAttribute = doc.CreateAttribute("productstate");
                // ReSharper disable once PossibleNullReferenceException
                enabledAttribute.InnerText = firewall.ProductState.ToLowerInvariant();
                if (node.Attributes != null)
                {
                    node.Attributes.Append(displayNameAttribute);
                    node.Attributes.Append(enabledAttribute);
                }

                firewallRootNode.AppendChild(node);
            }

            // ReSharper disable once PossibleNullReferenceException
            doc.SelectSingleNode(RootNode).AppendChild(firewallRootNode);

            using (StreamWriter streamWriter = TryOpenFile<StreamWriter>(ClientSettingsFile))
            {
                doc.Save(streamWriter);
            }
        }

        private static int InitializeLastPortNumber(bool server, bool isREServiceHost = false)
        {
            var doc = new XmlDocument();
            string attributeKey = GetPortAttribute(server, isREServiceHost);
            try
            {
                if (File.Exists(ClientSettingsFile))
                {
                    using (StreamReader streamReader = TryOpenFile<StreamReader>(ClientSettingsFile))
                    {
                        doc.Load(streamReader);
                    }

                    XPathNavigator navigator = doc.CreateNavigator();
                    XPathExpression expression = navigator.Compile("//port");
                    XPathNavigator? node = navigator.SelectSingleNode(expression);

                    if (node != null)
                    {
                        // If the attribute is missing, the navigator stays on the port element,
                        // whose empty inner XML makes int.Parse throw. That is logged as a warning
                        // and yields 0, as do a missing file and a missing port element.
                        node.MoveToAttribute(attributeKey, node.NamespaceURI);
                        // InnerXml of an attribute navigator is the attribute value, for example
                        // "8080" gives 8080.
                        return int.Parse(node.InnerXml, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }

            return 0;
        }

        private static string InitializeHostNameType()
        {
            var doc = new XmlDocument();
            try
            {
                if (File.Exists(ClientSettingsFile))
                {
                    using (StreamReader streamReader = TryOpenFile<StreamReader>(ClientSettingsFile))
                    {
                        doc.Load(streamReader);
                    }

                    XPathNavigator navigator = doc.CreateNavigator();
                    XPathExpression expression = navigator.Compile("//hostnametype");
                    XPathNavigator? node = navigator.SelectSingleNode(expression);

                    if (node != null)
                    {
                        // Same lookup as the port reader, but the attribute text is returned as
                        // is. Any failure, or a missing file or element, gives an empty string.
                        node.MoveToAttribute("hostnametype", node.NamespaceURI);
                        return node.InnerXml;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }

            return string.Empty;
        }

        private static Dictionary<KeyValuePair<string, bool>, string> InitializeUpdateFolders()
        {
            var folders = new Dictionary<KeyValuePair<string, bool>, string>();

            ProductCodeMapper.CompanyNames.ToList().ForEach(i => folders.Add(new KeyValuePair<string, bool>(i, false), Path.Combine(CommonAppData, i, "InstallationService", "updates")));
            // The client/server entry exists only once the NetSetup folder is known, which is why
            // NetSetupFolder rebuilds this map.
            if (!string.IsNullOrEmpty(EnvironmentFolderService.GetNetSetupFolder()))
                folders.Add(new KeyValuePair<string, bool>("tallatix", true), Path.Combine(EnvironmentFolderService.GetNetSetupFolder(), "InstallationService", "updates"));

            return folders;
        }

        /// <summary>Adds or updates a new attribute to the given subnode with a defined value to point you to the right path on the client or server.</summary>
        private static void WriteValueToClientSettingsFile(string rootNodeName, string subNodeName, string attributeName, string attributeValue)
        {
            // A new file gets rootNodeName as its root. The update branch below ignores that
            // parameter and appends to the RootNode element.
            if (!File.Exists(ClientSettingsFile))
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootNode = doc.CreateElement(rootNodeName);
                doc.AppendChild(rootNode);

                XmlNode node = doc.CreateElement(subNodeName);
                XmlAttribute attribute = doc.CreateAttribute(attributeName);
                attribute.InnerText = attributeValue;

                node.Attributes?.Append(attribute);

                // ReSharper disable once PossibleNullReferenceException
                rootNode.AppendChild(node);

                using (StreamWriter streamWriter = TryOpenFile<StreamWriter>(ClientSettingsFile))
                {
                    doc.Save(streamWriter);
                }
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                using (StreamReader streamReader = TryOpenFile<StreamReader>(ClientSettingsFile))
                {
                    doc.Load(streamReader);
                }

                XPathNavigator navigator = doc.CreateNavigator();
                // Finds the first element with this name at any depth. Its attribute is
                // overwritten or added, and otherwise a new element is appended under the root.
                XPathExpression expression = navigator.Compile("//" + subNodeName);
                XPathNavigator? node = navigator.SelectSingleNode(expression);

                if (node != null)
                {
                    if (node.MoveToAttribute(attributeName, node.NamespaceURI))
                    {
                        node.SetValue(attributeValue);
                    }
                    else
                    {
                        node.CreateAttribute(string.Empty, attributeName, node.NamespaceURI, attributeValue);
                    }
                }
                else
                {
                    XmlNode newNode = doc.CreateElement(subNodeName);
                    XmlAttribute attribute = doc.CreateAttribute(attributeName);
                    attribute.InnerText = attributeValue;
                    if (newNode.Attributes != null)
                    {
                        newNode.Attributes.Append(attribute);
                    }

                    // ReSharper disable once PossibleNullReferenceException
                    doc.SelectSingleNode(RootNode).AppendChild(newNode);
                }

                // The whole document is rewritten through a fresh StreamWriter, which replaces the
                // file's previous content.
                using (StreamWriter streamWriter = TryOpenFile<StreamWriter>(ClientSettingsFile))
                {
                    doc.Save(streamWriter);
                }
            }
        }
    }

    public static class ProcessHelper
    {
        public static bool IsProcessRunning(string process)
        {
            if (string.IsNullOrEmpty(process))
                return false;

            // Accepts a semicolon-separated list and drops empty parts. Names are upper-cased so
            // that matching ignores case; for example, "setup;Msiexec;" becomes SETUP and MSIEXEC.
            var processList = new List<string>(process.Split(';'));
            processList.RemoveAll(string.IsNullOrEmpty);
            processList = processList.ConvertAll(i => i.ToUpperInvariant());

            // Names are compared with Process.ProcessName, which has no file extension.
            foreach (var proc in Process.GetProcesses().Where(i => processList.Contains(i.ProcessName.ToUpperInvariant())))
            {
                try
                {
                    // Each matching process gets up to five seconds to exit, so the total wait
                    // grows with the number of matches. True is returned as soon as one is still
                    // running.
                    if (!proc.WaitForExit(5000))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // ignore
                }

            }
            return false;
        }
    }

    internal static class XmlHelper
    {
        internal static void SaveXml<T>(T updates, string fileName) where T : CollectionBase
        {
            if (updates == null)
                throw new ArgumentNullException(nameof(updates));

            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));
            string? directoryName = Path.GetDirectoryName(fileName);
            if (string.IsNullOrEmpty(directoryName))
                throw new ArgumentException("directory");
            Directory.CreateDirectory(directoryName);

            // Opened through TryOpenFile, so a file held by another process is retried, and an
            // existing file is overwritten.
            using (TextWriter writer = PathHelper.TryOpenFile<StreamWriter>(fileName))
            {
                var serializerNamespaces = new XmlSerializerNamespaces();
                // An empty prefix and namespace keep the serializer from writing its default xmlns
                // declarations on the root element.
                serializerNamespaces.Add(string.Empty, string.Empty);
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(writer, updates, serializerNamespaces);
            }
        }

        internal static UpdateCollection ReadUpdateXml(string fileName)
        {
            var col = ReadXml<UpdateCollection>(fileName);
            foreach (var item in col.Updates)
            {
                // new Version() is 0.0, so only a real version counts. When the installed version
                // already reaches it, for example long-running version 2.1 with 2.3 installed, the
                // message is cleared; with 2.0 installed it would be shown.
                if (item.LongRunningUpdateVersion != null && 
                    item.LongRunningUpdateVersion > new Version() && 
                    item.LongRunningUpdateVersion <= MsiHelper.GetInstalledVersion(item.SetupCode))
                {
                    // komponente ist bereits installiert. die nachricht muß nicht angezeigt werden
                    item.MessageBeforeLongRunningUpdate = string.Empty; 
                    continue;
                }
                // lrupdateversion ist größer als installierte
                item.MessageBeforeLongRunningUpdate = item.MessageBeforeLongRunningUpdateInternal;
            }
            return col;
        }

        internal static T ReadXml<T>(string fileName) where T : new()
        {
            // A missing or zero-length file skips deserialization and yields a new, empty T.
            if (File.Exists(fileName) && new FileInfo(fileName).Length > 0)
            {
                var serializer = new XmlSerializer(typeof(T));

                using (TextReader reader = PathHelper.TryOpenFile<StreamReader>(fileName))
                {
                    try
                    {
                        return (T)serializer.Deserialize(reader);
                    }
                    catch (InvalidOperationException e)
                    {
                        // Only InvalidOperationException, which XmlSerializer raises for malformed
                        // content, is logged and answered with a new T. Other exceptions
                        // propagate.
                        PathHelper.NetsetupLogger.Error($"DeSerialize {Path.GetFileName(fileName)} failed: {e.Message}");
                    }
                }
            }
            return new T();
        }
    }

    [Serializable()]
    [DataContract]
    public class HistoryItem
    {
        [DataMember]
        public Update Update { get; set; }
        [DataMember]
        [XmlAttribute("time")]
        public DateTime Time { get; set; }
        [DataMember]
        [XmlAttribute("installationresult")]
        public ActionResult InstallationResult { get; set; }
        [DataMember]
        [XmlAttribute("errormessage")]
        public string ErrorMessage { get; set; }


    }

    public class HistoryItemList
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        
        private List<HistoryItem> _list;

        /// <summary>
        /// One history file per machine, named &lt;MachineName&gt;_historyitems.xml in the local
        /// log folder.
        /// </summary>
        private readonly string _historyItemsXml = Path.Combine(PathHelper.LocalLogFolder, Environment.MachineName + "_historyitems.xml");

        public HistoryItemList()
        {
            // _list is always null at this point, so every new instance loads the file. A missing
            // or unreadable file gives an empty list.
            if (_list == null)
                DeSerialize();
        }

        public Collection<HistoryItem> GetList
        {
            // Collection<T> wraps the given list rather than copying it, so items added later show
            // through the returned collection.
            get { return new Collection<HistoryItem>(_list); }
        }

        public void AddItem(HistoryItem item)
        {
            _list.Add(item);
            // The whole list is rewritten after each addition. A failed write is only logged, and
            // the item stays in memory.
            Serialize();
        }

        private void DeSerialize()
        {
            _list = XmlHelper.ReadXml<List<HistoryItem>>(_historyItemsXml);
        }

        private void Serialize()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_historyItemsXml)!);
                var serializer = new XmlSerializer(typeof(List<HistoryItem>));
                using (TextWriter writer = PathHelper.TryOpenFile<StreamWriter>(_historyItemsXml))
                {
                    serializer.Serialize(writer, _list);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    public class InstallationCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Nullable, so "no exit code" can be told apart from 0.
        /// </summary>
        public int? Exitcode { get; set; }
        public IUpdate Update { get; set; }
        public ActionResult Result { get; set; }
        public Exception Error { get; set; }
    }

    public class InstallationProgressEventArgs : EventArgs
    {
        public IUpdate Update { get; set; }

        /// <summary>
        /// Progress is reported as a current count against a total, together with the name of the
        /// action in progress.
        /// </summary>
        public long TotalTicks { get; set; }
        public long CurrentTicks { get; set; }
        public string Action { get; set; }
    }

}
