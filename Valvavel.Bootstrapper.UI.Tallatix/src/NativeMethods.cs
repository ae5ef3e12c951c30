using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvavel.Bootstrapper.UI.Tallatix
{
    /// <summary>
    /// Windows functions the wizard calls: sharing a folder on the network and the user's
    /// downloads folder.
    /// </summary>
    internal static class NativeMethods
    {
        private const int NerrSuccess = 0;
        private const int NerrDuplicateShare = 2118;
        private static readonly Guid DownloadsFolderId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// Shares the folder under the name given, for any number of users; a share of that name
        /// that exists already is kept.
        /// </summary>
        public static void AddNetShare(string path, string shareName, string remark, int permissions, uint shareType)
        {
            var shareInfo = new ShareInfo2
            {
                NetName = shareName,
                Type = shareType,
                Remark = remark,
                Permissions = permissions,
                MaxUses = -1,
                Path = path
            };
            uint parameterError;
            int result = NetShareAdd(null, 2, ref shareInfo, out parameterError);
            if (result != NerrSuccess && result != NerrDuplicateShare)
            {
                throw new Win32Exception(result, "sharing " + path + " as " + shareName + " failed");
            }
        }

        /// <summary>
        /// The user's downloads folder; where the shell can't tell, the Downloads folder of the profile.
        /// </summary>
        public static string GetDownloadsFolderPath()
        {
            try
            {
                IntPtr pathPointer;
                if (SHGetKnownFolderPath(DownloadsFolderId, 0, IntPtr.Zero, out pathPointer) == 0)
                {
                    try
                    {
                        return Marshal.PtrToStringUni(pathPointer);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(pathPointer);
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ShareInfo2
        {
            public string NetName;
            public uint Type;
            public string Remark;
            public int Permissions;
            public int MaxUses;
            public int CurrentUses;
            public string Path;
            public string Password;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareAdd(string serverName, int level, ref ShareInfo2 buffer, out uint parameterError);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out IntPtr path);
    }
}
