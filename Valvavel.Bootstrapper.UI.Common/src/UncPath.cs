using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Questions about a network share of this computer, reached as \\machine\share.
    /// </summary>
    public static class UncPath
    {
        public static bool IsShared(string shareName)
        {
            return !string.IsNullOrEmpty(shareName) && Directory.Exists(GetUncPath(shareName));
        }

        /// <summary>
        /// True when an access rule of the shared folder names the account, e.g. "Jeder" (everyone).
        /// </summary>
        public static bool IsSharedWith(string shareName, string accountName)
        {
            DirectorySecurity security = Directory.GetAccessControl(GetUncPath(shareName));
            foreach (AuthorizationRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
            {
                string identity = rule.IdentityReference.Value;
                if (string.Equals(identity, accountName, StringComparison.OrdinalIgnoreCase)
                    || identity.EndsWith("\\" + accountName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static string GetUncPath(string shareName)
        {
            return @"\\" + Environment.MachineName + @"\" + shareName;
        }
    }
}
