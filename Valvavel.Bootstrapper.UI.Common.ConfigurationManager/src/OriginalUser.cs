/*
 * Gets the user name of the current Terminal Services session through the Windows WTS API and uses
 * it to decide whether a folder may be used. A folder under the parent of the current profile
 * folder, such as C:\Users, passes only when it is the session user's own folder or lies below it.
 * Folders elsewhere pass, and any exception fails the check.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    public static class OriginalUser
    {
        /// <summary>
        /// Only the member used here is declared; 5 is the WTSUserName value of the Win32
        /// WTS_INFO_CLASS enumeration.
        /// </summary>
        enum WTS_INFO_CLASS
        {
            WTSUserName = 5
        }

        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pointer);

        public static bool TryGetUserName(out string userName)
        {
            userName = string.Empty;
            IntPtr buffer = IntPtr.Zero;
            int count = 0;

            try
            {
                // IntPtr.Zero selects the current server and -1 the current session. The byte
                // count includes the terminating null, so count > 1 rules out an empty name.
                if (WTSQuerySessionInformation(IntPtr.Zero, -1, WTS_INFO_CLASS.WTSUserName, out buffer, out count) && count > 1)
                {
                    userName = Marshal.PtrToStringAnsi(buffer);
                    return true;
                }
            }
            finally
            {
                // The buffer is allocated by the WTS API and must be released with WTSFreeMemory
                // whenever one was returned, even if the query reported failure.
                if (buffer != IntPtr.Zero)
                {
                    WTSFreeMemory(buffer);
                }
            }
            return false;
        }

        public static bool CanOpenFolder(string downloadFolder)
        {
            try
            {
                // Comparisons are lowercase, matching case-insensitive Windows paths. The user
                // folder is matched as a whole path segment, so a sibling folder such as "anna2"
                // does not match a user "anna".
                string userprofileParentFolder = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)).ToString().ToLower();

                if (downloadFolder.ToLower().StartsWith(userprofileParentFolder))
                {
                    if (TryGetUserName(out string userName))
                    {
                        return ((downloadFolder.ToLower().TrimEnd('\\') + "\\").StartsWith(userprofileParentFolder + "\\" + userName.ToLower() + "\\"));  // = userfolder or subfolder
                    }
                    else
                    {
                        // Without a session user name, any folder under the users folder is
                        // refused.
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "Check if Layout folder is original users subfolder failed: " + ex.Message);
                return false;
            }
            
            return true; //only check for sub folders of "C:\Users"
        }
    }
}
