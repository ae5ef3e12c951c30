using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

[assembly: BootstrapperApplication(typeof(Valvavel.Bootstrapper.UI.Tallatix.TallatixBootstrapperApplication))]

namespace Valvavel.Bootstrapper.UI.Tallatix
{
    /// <summary>
    /// The wizard's start under Burn: detects the system, shows MainWindow on its own dispatcher
    /// thread and quits Burn with the result of what the wizard ran. MainWindow calls back for the
    /// steps around the installation (fairuse file, registry values, push file, netsetup access).
    /// </summary>
    public class TallatixBootstrapperApplication : BootstrapperApplication
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private InstallationEngine _installationEngine;
        private Settings _settings;
        private string _rescuedFairuseFile;
        private int _result;

        public static MainWindow View { get; private set; }

        protected override void Run()
        {
            _installationEngine = new InstallationEngine(this);
            // Burn detects asynchronously; the handler is attached before Engine.Detect so the
            // signal cannot be missed, and Wait blocks Run until detection reports.
            var detected = new ManualResetEventSlim();
            _installationEngine.Detect += (sender, e) => detected.Set();
            // _result starts at 0, so a wizard closed without any of these events quits Burn with
            // 0.
            _installationEngine.InstallationSuccess += (sender, e) => _result = 0;
            _installationEngine.InstallationError += (sender, e) => _result = e.Status;
            // A canceled installation quits Burn with 1602 instead of an error status.
            _installationEngine.InstallationCanceled += (sender, e) => _result = 1602;
            _settings = new Settings(_installationEngine);

            // Registered before Engine.Detect so the strategy sees the detection results.
            var rememberPropertyPatternStrategy = new RememberPropertyPatternStrategy(
                new RememberPropertyPatternStrategy.BundleInfo(GetBundleId(), GetUpgradeCode()), _settings);
            rememberPropertyPatternStrategy.Register(_installationEngine);

            Engine.Detect();
            detected.Wait();

            BundleTag bundleTag = _installationEngine.BundleTag;
            InstallationBehavior installationBehavior = GetInstallationBehavior();
            // Only a client bundle counts, and only when at least one related bundle is being
            // major-upgraded.
            bool isClientMajorUpdate = bundleTag == BundleTag.Client
                && _installationEngine.RelatedBundles.Values.Any(operation => operation == RelatedOperation.MajorUpgrade);
            string productName = _installationEngine.Manifest.Bundle.DisplayName;
            Engine.Log(LogLevel.Standard, $"bundle tag {bundleTag}, installation behavior {installationBehavior}, client major update {isClientMajorUpdate}");

            // WPF windows need an STA thread with a running dispatcher; Burn's thread here is used
            // only to wait.
            var uiThread = new Thread(() =>
            {
                // The pages find their brushes and styles in the application's resources.
                var application = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
                // Merged before MainWindow is built, since its pages resolve their styles while
                // loading.
                application.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/Valvavel.Bootstrapper.UI.Tallatix;component/src/Styles.xaml")
                });
                View = new MainWindow(_installationEngine, productName, _settings, this, bundleTag, installationBehavior, isClientMajorUpdate);
                View.Show();
                Dispatcher.Run();
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            // Engine.Quit must run only after the wizard's thread ends, because the UI sets
            // _result up to its close.
            uiThread.Join();

            Engine.Log(LogLevel.Standard, "wizard closed, result " + _result);
            Engine.Quit(_result);
        }

        /// <summary>
        /// Set by the starting setup as INSTALLBEHAVIOR (command line or bundle variable); otherwise
        /// it follows the requested action and what the detection found.
        /// </summary>
        private InstallationBehavior GetInstallationBehavior()
        {
            InstallationBehavior behavior;
            // The setting wins over the bundle variable. Parsing ignores case, and a missing value
            // parses to nothing and falls through.
            if (Enum.TryParse(Convert.ToString(_settings.GetSettingValue("INSTALLBEHAVIOR") ?? InstallationEngine.GetVariable("INSTALLBEHAVIOR"), CultureInfo.InvariantCulture), true, out behavior))
            {
                return behavior;
            }
            // An explicit launch action outranks the installation mode found by detection.
            switch (Command.Action)
            {
                case LaunchAction.Uninstall:
                    return InstallationBehavior.Uninstall;
                case LaunchAction.Repair:
                    return InstallationBehavior.Repair;
                case LaunchAction.Layout:
                    return InstallationBehavior.Download;
            }
            switch (_installationEngine.InstallationMode)
            {
                case InstallationMode.Maintenance:
                    return InstallationBehavior.Modify;
                case InstallationMode.Update:
                    return InstallationBehavior.Update;
                default:
                    return InstallationBehavior.Install;
            }
        }

        private Guid GetBundleId()
        {
            Guid bundleId;
            // Guid.Empty when the manifest has no registration or its id is not a GUID.
            return Guid.TryParse(_installationEngine.BurnManifest.Registration?.Id, out bundleId) ? bundleId : Guid.Empty;
        }

        private Guid GetUpgradeCode()
        {
            Guid upgradeCode;
            // The first related bundle whose action is "Upgrade" in any case gives the upgrade
            // code; Guid.Empty when none exists or its id does not parse.
            var relatedBundle = _installationEngine.BurnManifest.RelatedBundles.FirstOrDefault(bundle => string.Equals(bundle.Action, "Upgrade", StringComparison.OrdinalIgnoreCase));
            return Guid.TryParse(relatedBundle?.Id, out upgradeCode) ? upgradeCode : Guid.Empty;
        }

        private string FairuseFile
        {
            // Quotes are stripped so a quoted folder value still combines into a usable path.
            get { return Path.Combine(_settings.ReplaceVariables(BootstrapperConfiguration.Instance.FairusePath).Replace("\"", ""), "fairuse.xml"); }
        }

        private string NetsetupPath
        {
            get { return _settings.ReplaceVariables(BootstrapperConfiguration.Instance.NetSetupPath).Replace("\"", ""); }
        }

        /// <summary>
        /// Keeps a copy of the fairuse file, which removing the older version can take with it.
        /// </summary>
        public void RescueFairuse()
        {
            try
            {
                if (File.Exists(FairuseFile))
                {
                    // A fresh name on every call keeps File.Copy, which does not overwrite, from
                    // meeting an earlier copy.
                    _rescuedFairuseFile = Path.Combine(Path.GetTempPath(), "fairuse_" + Guid.NewGuid().ToString("N") + ".xml");
                    File.Copy(FairuseFile, _rescuedFairuseFile);
                    InstallationEngine.Log(LogLevel.Standard, "fairuse file rescued to " + _rescuedFairuseFile);
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "rescuing the fairuse file failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Puts the rescued fairuse file back where the installation left none.
        /// </summary>
        public void RestoreFairuse()
        {
            try
            {
                // Does nothing when RescueFairuse made no copy.
                if (_rescuedFairuseFile != null && File.Exists(_rescuedFairuseFile))
                {
                    // A fairuse file left by the installation wins; the rescued copy is deleted
                    // either way, so a second call does nothing.
                    if (!File.Exists(FairuseFile))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FairuseFile));
                        File.Copy(_rescuedFairuseFile, FairuseFile);
                        InstallationEngine.Log(LogLevel.Standard, "fairuse file restored to " + FairuseFile);
                    }
                    File.Delete(_rescuedFairuseFile);
                    _rescuedFairuseFile = null;
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "restoring the fairuse file failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the installation folder to the registry value config.xml names (installpath).
        /// </summary>
        public void WriteInstallLocationRegKey()
        {
            string registryPath = BootstrapperConfiguration.Instance.InstallPathStdRegistryPath;
            if (string.IsNullOrEmpty(registryPath))
            {
                return;
            }
            // The setting wins over the bundle variable; quotes are stripped as for the paths
            // above.
            string installDir = Convert.ToString(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.InstallDir)) ?? InstallationEngine.GetVariable(HelperClass.GetEnumValue(SettingsVariable.InstallDir)), CultureInfo.InvariantCulture).Replace("\"", "");
            WriteRegistryValue(registryPath, BootstrapperConfiguration.Instance.InstallPathStdRegistryKey, installDir);
        }

        /// <summary>
        /// Records the fairuse folder and the fairuse product id at the bundle's uninstall entry.
        /// </summary>
        public void WriteFairuseRegKeys()
        {
            // The bundle's uninstall entry is the Uninstall subkey named by WixBundleProviderKey.
            string bundleKey = UninstallKey + @"\" + Convert.ToString(InstallationEngine.GetVariable("WixBundleProviderKey"), CultureInfo.InvariantCulture);
            WriteRegistryValue(bundleKey, "FairusePath", Path.GetDirectoryName(FairuseFile));
            WriteRegistryValue(bundleKey, "ProductId", HelperClass.GetTallatixProductId());
        }

        /// <summary>
        /// A client set up from the server's netsetup share reports its version in the server's
        /// push file, under this product's package.
        /// </summary>
        public void PushUpdate()
        {
            try
            {
                // The folder the bundle was started from stands in for the server's netsetup
                // folder; the push file lies beside it.
                string source = Convert.ToString(InstallationEngine.GetVariable("WixBundleOriginalSource"), CultureInfo.InvariantCulture);
                XmlNode pushNode = BootstrapperConfiguration.Instance.PushInfoNode;
                // Without a start folder or a package name there is nothing to report, and the
                // method returns silently.
                if (string.IsNullOrEmpty(source) || pushNode?.Attributes?["name"] == null)
                {
                    return;
                }
                string pushFile = GetPushFile(Path.GetDirectoryName(source));
                if (!File.Exists(pushFile))
                {
                    InstallationEngine.Log(LogLevel.Standard, "no push file at " + pushFile);
                    return;
                }
                var doc = new XmlDocument();
                doc.Load(pushFile);
                var package = doc.SelectSingleNode("//package[@name='" + pushNode.Attributes["name"].Value + "']") as XmlElement;
                if (package == null)
                {
                    // The client only adds itself to a package the server has already listed; it
                    // never creates one.
                    return;
                }
                // An existing entry for this machine is reused, so each machine appears at most
                // once per package.
                var client = package.SelectSingleNode("client[@name='" + Environment.MachineName + "']") as XmlElement ?? (XmlElement)package.AppendChild(doc.CreateElement("client"));
                client.SetAttribute("name", Environment.MachineName);
                client.SetAttribute("version", _settings.WixBundleVersion);
                doc.Save(pushFile);
                InstallationEngine.Log(LogLevel.Standard, "push file updated for client " + Environment.MachineName);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "updating the push file failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The server lists this product's client package in the push file beside the netsetup
        /// folder (payload\client_package.xml), replacing its older entry and the packages
        /// config.xml removes from push.
        /// </summary>
        public void WritePushFile()
        {
            try
            {
                XmlNode pushNode = BootstrapperConfiguration.Instance.PushInfoNode;
                if (pushNode == null)
                {
                    return;
                }
                string pushFile = GetPushFile(NetsetupPath);
                var doc = new XmlDocument();
                if (File.Exists(pushFile))
                {
                    doc.Load(pushFile);
                }
                else
                {
                    // A new push file starts with an empty packages root, which the package is
                    // appended to below.
                    doc.AppendChild(doc.CreateElement("packages"));
                }
                string name = pushNode.Attributes?["name"]?.Value;
                // The product's own name is included so a rerun replaces its older entry; an
                // absent name is dropped.
                foreach (string removed in BootstrapperConfiguration.Instance.RemoveFromPush.Concat(new[] { name }).Where(value => value != null))
                {
                    // The matches are copied to a list first, so removing nodes does not disturb
                    // the enumeration.
                    foreach (XmlNode old in doc.SelectNodes("//package[@name='" + removed + "']").Cast<XmlNode>().ToList())
                    {
                        old.ParentNode.RemoveChild(old);
                    }
                }
                // Variables are replaced only in the package element's own attributes, not in its
                // children.
                XmlNode package = doc.ImportNode(pushNode, true);
                foreach (XmlAttribute attribute in package.Attributes)
                {
                    attribute.Value = _settings.ReplaceVariables(attribute.Value);
                }
                doc.DocumentElement.AppendChild(package);
                Directory.CreateDirectory(Path.GetDirectoryName(pushFile));
                doc.Save(pushFile);
                InstallationEngine.Log(LogLevel.Standard, "push file written: " + pushFile);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "writing the push file failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Lets everyone read the netsetup folder, from which the workstations install.
        /// </summary>
        public void SetNetsetupAccess()
        {
            try
            {
                if (!Directory.Exists(NetsetupPath))
                {
                    return;
                }
                DirectorySecurity security = Directory.GetAccessControl(NetsetupPath);
                // WorldSid is Everyone; the inheritance flags carry read access to all subfolders
                // and files.
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(NetsetupPath, security);
                InstallationEngine.Log(LogLevel.Standard, "netsetup folder readable for everyone: " + NetsetupPath);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "setting the netsetup access failed: " + ex.Message);
            }
        }

        private static string GetPushFile(string netsetupPath)
        {
            // Example: "\\srv\share\netsetup\" trims to "\\srv\share\netsetup", whose parent gives
            // "\\srv\share\payload\client_package.xml".
            return Path.Combine(Path.Combine(Directory.GetParent(netsetupPath.TrimEnd('\\', '/')).ToString(), "payload"), "client_package.xml");
        }

        private static void WriteRegistryValue(string path, string name, string value)
        {
            try
            {
                // The 32-bit registry view is used, so on 64-bit Windows values land under
                // WOW6432Node. CreateSubKey opens the key or creates it.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey key = hklm.CreateSubKey(path))
                {
                    // A null value is written as an empty string.
                    key.SetValue(name, value ?? string.Empty);
                }
                InstallationEngine.Log(LogLevel.Standard, "registry value written: " + path + @"\" + name);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so one failed value does not stop the wizard.
                InstallationEngine.Log(LogLevel.Error, "writing registry value " + path + @"\" + name + " failed: " + ex.Message);
            }
        }
    }
}
