using System;
using Microsoft.Win32;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Settings of this installation found in the registry and the netsetup folder.
    /// </summary>
    public static class ConfigurationManager
    {
        /// <summary>
        /// True on the server of a client-server installation (its folder key exists).
        /// </summary>
        public static bool ServerInstallation
        {
            get
            {
                try
                {
                    using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (var serverKey = localKey.OpenSubKey(Constants.DataFolderKeyOnServer, false))
                    {
                        return serverKey != null;
                    }
                }
                catch (Exception ex)
                {
                    PathHelper.NetsetupLogger.Warn(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// The server's name: the host of a netsetup share (\\server\share), else this machine.
        /// </summary>
        public static string ServerMachineName
        {
            get
            {
                var netSetupFolder = EnvironmentFolderService.GetNetSetupFolder();
                if (netSetupFolder.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return netSetupFolder.Substring(2).Split('\\')[0];
                }
                return Environment.MachineName;
            }
        }
    }
}
