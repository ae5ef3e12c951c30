using Valvavel.InstallationService.Common;
using static Valvavel.InstallationService.Common.PathHelper;
using System;
using System.IO;
using System.Xml;

namespace Valvavel.InstallationService.Service
{
    public static class AdminModeHelper
    {
        public static bool IsManagedAdminMode(string netSetupFolder)
        {
            bool result = false;
            NetsetupLogger.Info("[AdminMode] check if IS running on client");
            // Short-circuit evaluation means the settings file is only read when the folder looks
            // like a network path.
            if (IsRunningOnClient(netSetupFolder) && GetAdminModeSettings(netSetupFolder) == AdminMode.Managed)
                result = true;

            NetsetupLogger.Info("[AdminMode] " + (result ? "managed admin mode is active" : "admin mode is not active"));
            return result;
        }

        private static bool IsRunningOnClient(string netSetupFolder)
        {
            NetsetupLogger.Info("[AdminMode] netsetupfolder = '" + netSetupFolder + "'");
            // A null folder throws here, and nothing in this class catches it.
            if (netSetupFolder.StartsWith("\\\\", StringComparison.OrdinalIgnoreCase))
            {
                NetsetupLogger.Info("[AdminMode] IS runs on a client machine because netsetupfolder starts with \\\\");
                return true;
            }
            return false;
        }

        private static AdminMode GetAdminModeSettings(string netSetupFolder)
        {
            AdminMode result = AdminMode.NoActive;
            try
            {
                var settingsXml = Path.Combine(netSetupFolder, "Installationservice", "updates", "settings.xml");
                NetsetupLogger.Info("[AdminMode] reading = '" + settingsXml + "'");

                if (File.Exists(settingsXml))
                {
                    var doc = new XmlDocument();
                    doc.Load(settingsXml);
                    // The XPath takes the first mode attribute of any adminmode element anywhere
                    // in the document.
                    var node = doc.SelectSingleNode("//adminmode/@mode");
                    // mode="1" gives Managed, while "0" or "2" stays NoActive; a non-numeric value
                    // such as "yes" makes Int32.Parse throw, which lands in the catch below.
                    if (node != null && !String.IsNullOrEmpty(node.Value) && Int32.Parse(node.Value) == 0x1)
                        result = AdminMode.Managed;
                }
            }
            catch (Exception ex)
            {
                NetsetupLogger.Error(ex, "exception while reading the settings.xml file.");
            }
            return result;
        }

        private enum AdminMode
        {
            NoActive = 0,
            Managed = 1,
        }
    }
}
