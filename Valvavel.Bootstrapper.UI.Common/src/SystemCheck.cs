using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// The scout: evaluates scoutsettings.xml and config.xml against this machine and lists the
    /// problems found. A Block problem makes the result Error, any other problem Warning.
    /// </summary>
    public static class SystemCheck
    {
        /// <summary>
        /// Always opened in the 32-bit registry view, the same view that RegisterLine writes the
        /// line keys to.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Null until CheckScout has run, which makes IsStdInSameMajorInstalled false.
        /// </summary>
        private static LicenseBits _installedLicenseBits;

        /// <summary>
        /// Set by CheckScout: a bundle of this product with the same major version is installed.
        /// </summary>
        public static bool IsSameProductMajorInstalled { get; private set; }

        /// <summary>
        /// The same major version is installed and its licence is a Standard one.
        /// </summary>
        public static bool IsStdInSameMajorInstalled()
        {
            // Only meaningful after CheckScout, which sets both the flag and the licence bits.
            return IsSameProductMajorInstalled && _installedLicenseBits != null && _installedLicenseBits.Standard == true;
        }

        public static CheckState CheckScout(out List<ScoutProblem> problems, Dictionary<string, string> stringResource, InstallationMode installationMode,
            bool activateServerScoutMessages, BundleTag bundleTag, Settings settings, InstallationModel installationModel, string serial)
        {
            // A new list on every call; problems from an earlier run are not kept.
            problems = new List<ScoutProblem>();
            InstallationEngine.Log(LogLevel.Standard, "Scout: mode " + installationMode + ", bundle " + bundleTag + ", serial given: " + !string.IsNullOrEmpty(serial));

            // Recomputed on every run from the related upgrade bundles in the burn manifest.
            IsSameProductMajorInstalled = GetSameProductMajorInstalled(installationModel.InstallationEngine);

            // Blocked modes always add a Block problem, so the result is Error whatever else is
            // found.
            if (installationMode == InstallationMode.Blocked || installationMode == InstallationMode.BlockedAddOn)
            {
                AddProblem(problems, stringResource, ScoutType.Block, "ScoutInstallationBlocked");
            }

            CheckOSVersion(problems, stringResource);
            CheckNetFramework(problems, stringResource);
            // RAM that could not be read reaches the hardware checks as 0.
            CheckHardware(problems, stringResource, GetSystemSettings());

            ServerNameCheck serverNameCheck = BootstrapperConfiguration.Instance.ServerNameCheck;
            // Server name messages appear only when the caller asks for them and the configuration
            // defines the check.
            if (activateServerScoutMessages && serverNameCheck != null && !serverNameCheck.IsCheckOkay())
            {
                AddProblem(problems, stringResource, serverNameCheck.ScoutType, serverNameCheck.Message);
            }

            foreach (ApplicationBlockItem block in BootstrapperConfiguration.Instance.ApplicationBlocks)
            {
                // An application that is not installed yields null and never matches a block.
                if (IsInRange(GetInstalledVersion(block.Guid), block))
                {
                    AddProblem(problems, stringResource, block.ScoutType, block.ErrorMessageReference);
                }
            }

            if (BootstrapperConfiguration.Instance.LineBlocksEnabled)
            {
                CheckLineBlocks(problems, stringResource);
            }

            // Quotes are removed so the expanded value can be used as a plain path.
            string fairusePath = settings.ReplaceVariables(BootstrapperConfiguration.Instance.FairusePath).Replace("\"", "");
            // Kept in the field so IsStdInSameMajorInstalled can use it after this call.
            _installedLicenseBits = LicenseHandler.GetInstalledVersionLicenseBits(fairusePath, HelperClass.GetTallatixProductId());
            foreach (FairuseBitBlockItem block in BootstrapperConfiguration.Instance.FairuseBitBlocks)
            {
                if (!block.IsCheckOkay(_installedLicenseBits))
                {
                    AddProblem(problems, stringResource, block.ScoutType, block.ErrorMessageReference);
                }
            }

            // FairuseAdminRights is not Block, so missing admin rights on their own give Warning,
            // not Error.
            if (!IsAdministrator())
            {
                AddProblem(problems, stringResource, ScoutType.FairuseAdminRights, "ScoutFairuseAdminRights");
            }

            // The error page shows the first problem, so blocks come first.
            problems = problems.OrderBy(problem => problem.ScoutType == ScoutType.Block ? 0 : 1).ToList();
            // OrderBy is stable: within the blocks and within the rest, problems keep the order in
            // which the checks added them.
            foreach (ScoutProblem problem in problems)
            {
                InstallationEngine.Log(LogLevel.Standard, "Scout problem (" + problem.ScoutType + "): " + problem.ErrorMessage);
            }

            if (problems.Any(problem => problem.ScoutType == ScoutType.Block))
            {
                return CheckState.Error;
            }
            // Checks of type None were never added, so they never turn the result into Warning.
            return problems.Count > 0 ? CheckState.Warning : CheckState.NoProblem;
        }

        /// <summary>
        /// True when Windows waits for a restart to finish an earlier installation or update.
        /// </summary>
        public static bool IsRebootPending()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                using (RegistryKey cbs = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending"))
                using (RegistryKey wu = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired"))
                using (RegistryKey sessionManager = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager"))
                {
                    // Any one of the three Windows markers counts: the servicing key, the update
                    // key, or queued file renames.
                    return cbs != null || wu != null || sessionManager?.GetValue("PendingFileRenameOperations") != null;
                }
            }
        }

        /// <summary>
        /// The bundle id (uninstall key) of the installed bundle registered with the upgrade code;
        /// Guid.Empty when none is installed.
        /// </summary>
        public static Guid GetInstalledRegistryKey(Guid upgradeCode)
        {
            // "B" gives the braced form {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}; the registered
            // codes are compared ignoring case.
            string code = upgradeCode.ToString("B");
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey uninstall = hklm.OpenSubKey(UninstallKey))
            {
                if (uninstall == null)
                {
                    return Guid.Empty;
                }
                // The first match wins; a subkey whose name is not a GUID is skipped even when its
                // upgrade code matches.
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey bundle = uninstall.OpenSubKey(name))
                    {
                        // BundleUpgradeCode is a multi-string; a value of any other kind gives
                        // null and the entry is skipped.
                        var upgradeCodes = bundle?.GetValue("BundleUpgradeCode") as string[];
                        Guid key;
                        if (upgradeCodes != null && upgradeCodes.Contains(code, StringComparer.OrdinalIgnoreCase) && Guid.TryParse(name, out key))
                        {
                            return key;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        private static bool GetSameProductMajorInstalled(InstallationEngine engine)
        {
            Version current;
            // No manifest, or a WixBundleVersion that does not parse, counts as not installed.
            if (engine?.BurnManifest == null || !Version.TryParse(Convert.ToString(InstallationEngine.GetVariable("WixBundleVersion"), CultureInfo.InvariantCulture), out current))
            {
                return false;
            }
            foreach (var relatedBundle in engine.BurnManifest.RelatedBundles.Where(bundle => string.Equals(bundle.Action, "Upgrade", StringComparison.OrdinalIgnoreCase)))
            {
                Guid upgradeCode;
                if (Guid.TryParse(relatedBundle.Id, out upgradeCode))
                {
                    Version installed = GetRegisteredVersion(GetInstalledRegistryKey(upgradeCode));
                    // Only the major part is compared: an installed 3.0 matches a running 3.7, and
                    // 4.0 does not.
                    if (installed != null && installed.Major == current.Major)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static Version GetRegisteredVersion(Guid key)
        {
            if (key == Guid.Empty)
            {
                return null;
            }
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey entry = hklm.OpenSubKey(UninstallKey + @"\" + key.ToString("B")))
            {
                Version version;
                // BundleVersion wins and DisplayVersion is the fallback; a missing key or text
                // that is not a version gives null.
                string text = Convert.ToString(entry?.GetValue("BundleVersion") ?? entry?.GetValue("DisplayVersion"), CultureInfo.InvariantCulture);
                return Version.TryParse(text, out version) ? version : null;
            }
        }

        /// <summary>
        /// The version of an application: its own uninstall entry, else the bundle registered with
        /// it as upgrade code.
        /// </summary>
        private static Version GetInstalledVersion(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                return null;
            }
            // The guid is tried first as a bundle id, then as an upgrade code.
            return GetRegisteredVersion(guid) ?? GetRegisteredVersion(GetInstalledRegistryKey(guid));
        }

        /// <summary>
        /// Blocks from the current product line (bundle variable Line) against other lines that are
        /// registered on this machine.
        /// </summary>
        private static void CheckLineBlocks(List<ScoutProblem> problems, Dictionary<string, string> stringResource)
        {
            string currentLine = Convert.ToString(InstallationEngine.GetVariable("Line"), CultureInfo.InvariantCulture);
            // Line names are matched ignoring case.
            foreach (var line in ScoutSettings.Instance.LineBlocks.Where(pair => string.Equals(pair.Key.Name, currentLine, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (LineBlockItem block in line.Value)
                {
                    if (IsInRange(GetLineVersion(block.Guid), block))
                    {
                        AddProblem(problems, stringResource, block.ScoutType, block.ErrorMessageReference);
                    }
                }
            }
        }

        /// <summary>
        /// A line's uninstall entry names its bundles; the highest of their versions counts.
        /// </summary>
        private static Version GetLineVersion(Guid lineGuid)
        {
            if (lineGuid == Guid.Empty)
            {
                return null;
            }
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey line = hklm.OpenSubKey(UninstallKey + @"\" + lineGuid.ToString("B")))
            {
                if (line == null)
                {
                    return null;
                }
                // Value names that are GUIDs are the bundle provider keys added by RegisterLine;
                // other values such as SystemComponent are skipped. With no registered bundle the
                // result is null.
                return line.GetValueNames()
                    .Select(name => { Guid key; return Guid.TryParse(name, out key) ? GetRegisteredVersion(key) : null; })
                    .Where(version => version != null)
                    .DefaultIfEmpty(null)
                    .Max();
            }
        }

        /// <summary>
        /// An installed version within the item's bounds; a maximum of 0 and a minor of -1 set no bound.
        /// </summary>
        private static bool IsInRange(Version version, CrossBlockItem item)
        {
            if (version == null)
            {
                return false;
            }
            // Example: minimum 5 with minor 2 and maximum 7 with minor 1. Then 5.1 fails, 5.2, 6.9
            // and 7.1 pass, and 7.2 fails. Build and revision are ignored.
            bool aboveMinimum = version.Major > item.MinimumVersion
                || (version.Major == item.MinimumVersion && (item.MinimumVersionMinor < 0 || version.Minor >= item.MinimumVersionMinor));
            bool belowMaximum = item.MaximumVersion == 0 || version.Major < item.MaximumVersion
                || (version.Major == item.MaximumVersion && (item.MaximumVersionMinor < 0 || version.Minor <= item.MaximumVersionMinor));
            return aboveMinimum && belowMaximum;
        }

        private static void CheckOSVersion(List<ScoutProblem> problems, Dictionary<string, string> stringResource)
        {
            bool isServer;
            // Versions are compared as integers, so the WindowsVersion values must rise with each
            // Windows release for the minimum and maximum checks to hold.
            int current = (int)GetWindowsVersion(out isServer);
            InstallationEngine.Log(LogLevel.Standard, "Scout: Windows version " + (WindowsVersion)current + (isServer ? " (server)" : string.Empty));
            foreach (OSVersionCheck check in ScoutSettings.Instance.OSVersionChecks)
            {
                bool serverCheck = check is ServerOSVersionMinRequiredCheck || check is ServerOSVersionMinRecommendedCheck || check is ServerOSVersionMaxRecommendedCheck;
                // Server checks apply only on servers, and all other checks only on workstations.
                if (serverCheck != isServer)
                {
                    continue;
                }
                bool isMaximum = check is WorkstationOSVersionMaxRecommendedCheck || check is ServerOSVersionMaxRecommendedCheck;
                // Maximum checks flag a newer Windows and the others an older one; an equal
                // version passes both.
                if (isMaximum ? current > check.Version : current < check.Version)
                {
                    AddProblem(problems, stringResource, check.ScoutType, check.Message);
                }
            }
        }

        private static void CheckNetFramework(List<ScoutProblem> problems, Dictionary<string, string> stringResource)
        {
            int release = GetNetFrameworkRelease();
            InstallationEngine.Log(LogLevel.Standard, "Scout: .NET Framework release " + release);
            foreach (NetFrameworkCheck check in ScoutSettings.Instance.NetFrameworkChecks)
            {
                // Without the v4 Full key the release is 0, so every check here adds its problem.
                if (release < check.Release)
                {
                    AddProblem(problems, stringResource, check.ScoutType, check.Message);
                }
            }
        }

        private static void CheckHardware(List<ScoutProblem> problems, Dictionary<string, string> stringResource, SystemSettings systemSettings)
        {
            InstallationEngine.Log(LogLevel.Standard, string.Format(CultureInfo.InvariantCulture, "Scout: {0} MB RAM, screen {1}x{2}, {3} bit",
                systemSettings.TotalRam, systemSettings.ScreenResolutionX, systemSettings.ScreenResolutionY, systemSettings.ColorDepth));
            foreach (HardwareCheckItem check in ScoutSettings.Instance.HardwareChecks)
            {
                if (!check.IsCheckOkay(systemSettings))
                {
                    AddProblem(problems, stringResource, check.ScoutType, check.Message);
                }
            }
        }

        /// <summary>
        /// Checks switched off with type none add nothing; a message is a string resource key or the
        /// text itself.
        /// </summary>
        private static void AddProblem(List<ScoutProblem> problems, Dictionary<string, string> stringResource, ScoutType scoutType, string message)
        {
            // Type None switches a check off in the configuration.
            if (scoutType == ScoutType.None)
            {
                return;
            }
            string text;
            // A message that is not a key, or a missing resource table, uses the message text
            // itself; a null message stays null.
            if (message == null || stringResource == null || !stringResource.TryGetValue(message, out text))
            {
                text = message;
            }
            problems.Add(new ScoutProblem { ScoutType = scoutType, ErrorMessage = text });
        }

        private static WindowsVersion GetWindowsVersion(out bool isServer)
        {
            isServer = false;
            // Non-NT platforms give Unknown, with isServer false.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return WindowsVersion.Unknown;
            }
            using (RegistryKey productOptions = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\ProductOptions"))
            {
                string productType = Convert.ToString(productOptions?.GetValue("ProductType"), CultureInfo.InvariantCulture);
                // Any ProductType other than WinNT counts as a server; a missing value counts as a
                // workstation.
                isServer = !string.IsNullOrEmpty(productType) && !string.Equals(productType, "WinNT", StringComparison.OrdinalIgnoreCase);
            }
            Version version = Environment.OSVersion.Version;
            using (RegistryKey currentVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // Without a manifest Windows 10 reports 6.2; the registry holds the real major.
                if (currentVersion?.GetValue("CurrentMajorVersionNumber") is int major && major >= 10)
                {
                    return isServer ? WindowsVersion.Windows10Server : WindowsVersion.Windows10;
                }
            }
            // Major and minor are packed into one number, e.g. 6.1 gives 61; 6.3 is reported like
            // 6.2.
            switch (version.Major * 10 + version.Minor)
            {
                case 51: return WindowsVersion.WindowsXP;
                case 52: return WindowsVersion.Windows2003;
                case 60: return isServer ? WindowsVersion.Windows2008 : WindowsVersion.WindowsVista;
                case 61: return isServer ? WindowsVersion.Windows2008R2 : WindowsVersion.Windows7;
                case 62:
                case 63: return isServer ? WindowsVersion.Windows2012 : WindowsVersion.Windows8;
                default: return version.Major >= 10 ? (isServer ? WindowsVersion.Windows10Server : WindowsVersion.Windows10) : WindowsVersion.Unknown;
            }
        }

        /// <summary>
        /// The release number of the installed .NET Framework 4.5 or later; 0 when there is none.
        /// </summary>
        private static int GetNetFrameworkRelease()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey ndp = hklm.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                // Release is read as a DWORD; a missing key or a value of another kind gives 0.
                return ndp?.GetValue("Release") is int release ? release : 0;
            }
        }

        private static SystemSettings GetSystemSettings()
        {
            var systemSettings = new SystemSettings { TotalRam = GetTotalRamInMb() };
            try
            {
                var screen = System.Windows.Forms.Screen.PrimaryScreen;
                systemSettings.ScreenResolutionX = screen.Bounds.Width;
                systemSettings.ScreenResolutionY = screen.Bounds.Height;
                systemSettings.ColorDepth = screen.BitsPerPixel;
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "Scout: no screen found: " + ex.Message);
            }
            return systemSettings;
        }

        private static int GetTotalRamInMb()
        {
            try
            {
                var status = new MemoryStatusEx();
                if (GlobalMemoryStatusEx(status))
                {
                    // Bytes to MB, e.g. 17179869184 / 1048576 = 16384.
                    return (int)(status.TotalPhys / (1024 * 1024));
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Mono: its own counter tells the physical memory.
                using (var counter = new PerformanceCounter("Mono Memory", "Total Physical Memory"))
                {
                    return (int)(counter.RawValue / (1024 * 1024));
                }
            }
            // A failed GlobalMemoryStatusEx call gives 0.
            return 0;
        }

        private static bool IsAdministrator()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MemoryStatusEx
        {
            /// <summary>
            /// The API needs the structure size set before the call, and the field order must match
            /// the native layout.
            /// </summary>
            public uint Length = (uint)Marshal.SizeOf(typeof(MemoryStatusEx));
            public uint MemoryLoad;
            public ulong TotalPhys;
            public ulong AvailPhys;
            public ulong TotalPageFile;
            public ulong AvailPageFile;
            public ulong TotalVirtual;
            public ulong AvailVirtual;
            public ulong AvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx([In, Out] MemoryStatusEx buffer);
    }
}
