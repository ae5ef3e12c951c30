using System;
using System.IO;
using Microsoft.Win32;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Finds the netsetup folder of the installation in the registry.
    /// </summary>
    public static class EnvironmentFolderService
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The netsetup folder: the DatenNetsetup value of the folder key, else the netsetup folder
        /// below DatenRoot; empty when neither is set.
        /// </summary>
        public static string GetNetSetupFolder()
        {
            try
            {
                using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey folderKey = localKey.OpenSubKey(Constants.DataFolderKey, false))
                {
                    if (folderKey == null)
                        return string.Empty;

                    var netSetupFolder = folderKey.GetValue(Constants.DataNetSetupSubkey, string.Empty) as string;
                    if (!string.IsNullOrEmpty(netSetupFolder))
                        return netSetupFolder;

                    var dataRoot = folderKey.GetValue(Constants.DataRootValue, string.Empty) as string;
                    if (!string.IsNullOrEmpty(dataRoot))
                        return Path.Combine(dataRoot, Constants.NetSetupDirectoryName);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }

            return string.Empty;
        }
    }
}
