using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Queries of Windows Installer (installed products, versions, codes) and of the bundles
    /// registered by Burn.
    /// </summary>
    public static class MsiHelper
    {
        private const uint ErrorSuccess = 0;
        private const uint ErrorMoreData = 234;
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The guid in the form Windows Installer uses ("{XXXXXXXX-...}"), empty for Guid.Empty.
        /// </summary>
        public static string GuidToString(Guid guid)
        {
            return guid == Guid.Empty ? string.Empty : guid.ToString("B").ToUpperInvariant();
        }

        /// <summary>
        /// The installed version of a product: the code may be an MSI product code, an MSI upgrade
        /// code (highest related product) or a bundle upgrade code. 0.0 when nothing is installed.
        /// </summary>
        public static Version GetInstalledVersion(Guid setupCode)
        {
            var version = GetProductVersion(setupCode);
            if (version != null)
                return version;

            var installed = new Version();
            foreach (var productCode in GetRelatedProducts(setupCode))
            {
                var related = GetProductVersion(productCode);
                if (related != null && related > installed)
                    installed = related;
            }

            var bundleVersion = GetInstalledVersionWixBundle(setupCode);
            return bundleVersion > installed ? bundleVersion : installed;
        }

        /// <summary>
        /// The highest version of the bundles registered with the given bundle upgrade code (or
        /// bundle id); 0.0 when none is registered.
        /// </summary>
        public static Version GetInstalledVersionWixBundle(Guid bundleGuid)
        {
            var installed = new Version();
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var uninstall = localKey.OpenSubKey(UninstallKey, false))
                {
                    if (uninstall == null)
                        return installed;
                    var code = GuidToString(bundleGuid);
                    foreach (var name in uninstall.GetSubKeyNames())
                    {
                        using (var bundle = uninstall.OpenSubKey(name, false))
                        {
                            var upgradeCodes = bundle?.GetValue("BundleUpgradeCode") as string[] ?? new string[0];
                            if (!string.Equals(name, code, StringComparison.OrdinalIgnoreCase) && !upgradeCodes.Any(u => string.Equals(u, code, StringComparison.OrdinalIgnoreCase)))
                                continue;
                            if (Version.TryParse(bundle.GetValue("BundleVersion") as string, out var version) && version > installed)
                                installed = version;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
            return installed;
        }

        /// <summary>
        /// The product code of the first installed product of an upgrade code; Guid.Empty if none.
        /// </summary>
        public static Guid GetMsiProductCode(Guid msiUpgradeCode)
        {
            return GetRelatedProducts(msiUpgradeCode).FirstOrDefault();
        }

        /// <summary>
        /// The upgrade code of an installed product; Guid.Empty if it is not installed.
        /// </summary>
        public static Guid GetMsiUpgradeCode(Guid msiProductCode)
        {
            var upgradeCode = GetProductInfo(msiProductCode, "UpgradeCode");
            return Guid.TryParse(upgradeCode, out var guid) ? guid : Guid.Empty;
        }

        /// <summary>
        /// Serial number, product code and product name of the licence of a bundle; empty strings
        /// when the bundle holds no licence.
        /// </summary>
        public static Tuple<string, string, string> GetFairUseInformationForWixBundleCode(Guid wixBundleCode)
        {
            try
            {
                var fairUse = FairUseHelper.GetFairUse(GuidToString(wixBundleCode));
                if (fairUse != null)
                {
                    var serial = fairUse.GetSerialNrList().Split(';').FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? string.Empty;
                    var productCode = string.IsNullOrEmpty(serial) ? string.Empty : fairUse.GetProductCodeFromSerialNr(serial);
                    var productName = string.IsNullOrEmpty(serial) ? string.Empty : fairUse.GetProductNameFromSerialNr(serial);
                    return Tuple.Create(serial, productCode, productName);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "GetFairUseInformationForWixBundleCode");
            }
            return Tuple.Create(string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Windows Installer holds its execution mutex while any package installs.
        /// </summary>
        public static bool IsAnyMsiInstallationRunning()
        {
            if (Mutex.TryOpenExisting(@"Global\_MSIExecute", out var mutex))
            {
                mutex.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A bundle (Burn engine) of these products is running when another process whose name starts
        /// with Constants.TallatixDirectoryName runs.
        /// </summary>
        public static bool IsAnyTallatixBurnInstallationRunning()
        {
            var ownId = Process.GetCurrentProcess().Id;
            return Process.GetProcesses().Any(p => p.Id != ownId && p.ProcessName.StartsWith(Constants.TallatixDirectoryName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Marks in the registry (Constants.IsInstallationRunningKey) that the service installs.
        /// </summary>
        public static void SetInstallationRunning(bool running)
        {
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (running)
                        localKey.CreateSubKey(Constants.IsInstallationRunningKey)?.Dispose();
                    else
                        localKey.DeleteSubKeyTree(Constants.IsInstallationRunningKey, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
        }

        private static Version GetProductVersion(Guid productCode)
        {
            return Version.TryParse(GetProductInfo(productCode, "VersionString"), out var version) ? version : null;
        }

        private static string GetProductInfo(Guid productCode, string property)
        {
            if (productCode == Guid.Empty)
                return string.Empty;
            var buffer = new StringBuilder(64);
            var length = (uint)buffer.Capacity;
            var result = NativeMethods.MsiGetProductInfo(GuidToString(productCode), property, buffer, ref length);
            if (result == ErrorMoreData)
            {
                buffer = new StringBuilder((int)++length);
                result = NativeMethods.MsiGetProductInfo(GuidToString(productCode), property, buffer, ref length);
            }
            return result == ErrorSuccess ? buffer.ToString() : string.Empty;
        }

        private static Guid[] GetRelatedProducts(Guid upgradeCode)
        {
            if (upgradeCode == Guid.Empty)
                return new Guid[0];
            var products = new System.Collections.Generic.List<Guid>();
            var buffer = new StringBuilder(39);
            for (uint index = 0; NativeMethods.MsiEnumRelatedProducts(GuidToString(upgradeCode), 0, index, buffer) == ErrorSuccess; index++)
            {
                if (Guid.TryParse(buffer.ToString(), out var productCode))
                    products.Add(productCode);
            }
            return products.ToArray();
        }

        private static class NativeMethods
        {
            [DllImport("msi.dll", CharSet = CharSet.Unicode)]
            internal static extern uint MsiGetProductInfo(string product, string property, StringBuilder valueBuf, ref uint valueLength);

            [DllImport("msi.dll", CharSet = CharSet.Unicode)]
            internal static extern uint MsiEnumRelatedProducts(string upgradeCode, uint reserved, uint index, StringBuilder productBuf);
        }
    }
}
