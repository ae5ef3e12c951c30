using System;
using System.Runtime.InteropServices;

namespace Security.WinTrust
{
    /// <summary>
    /// Checks the embedded Authenticode signature of a file through WinVerifyTrust.
    /// </summary>
    public static class WinTrust
    {
        // WINTRUST_ACTION_GENERIC_VERIFY_V2
        private static readonly Guid GenericVerifyV2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        /// <summary>
        /// True only when WinVerifyTrust accepts the file's embedded signature.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string fileName)
        {
            // WinVerifyTrust checks StructSize against the layout it expects. CharSet.Unicode
            // makes FilePath marshal as a UTF-16 string for the Unicode entry point.
            var fileInfo = new WinTrustFileInfo { StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), FilePath = fileName };
            IntPtr fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                // The block comes straight from AllocHGlobal and holds no earlier structure, so
                // there is nothing old to delete.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WinTrustData
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    UIChoice = WinTrustDataUIChoice.None,
                    RevocationChecks = WinTrustDataRevocationChecks.None,
                    UnionChoice = WinTrustDataChoice.File,
                    StateAction = WinTrustDataStateAction.Ignore,
                    ProvFlags = WinTrustDataProvFlags.RevocationCheckNone,
                    UIContext = WinTrustDataUIContext.Execute,
                    FileInfoPtr = fileInfoPtr
                };
                // A static readonly field cannot be passed by ref, so the GUID is copied to a
                // local first.
                var action = GenericVerifyV2;
                var result = (WinVerifyTrustResult)NativeMethods.WinVerifyTrust(IntPtr.Zero, ref action, ref data);
                // Only Success counts as signed. Every other status, error or not, returns false.
                // Revocation is never checked and no dialog is shown.
                return result == WinVerifyTrustResult.Success;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of FilePath that StructureToPtr
                // allocated. It has to run before FreeHGlobal, because it reads the pointer stored
                // inside the block.
                Marshal.DestroyStructure(fileInfoPtr, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public WinTrustDataUIChoice UIChoice;
            public WinTrustDataRevocationChecks RevocationChecks;
            public WinTrustDataChoice UnionChoice;
            public IntPtr FileInfoPtr;
            public WinTrustDataStateAction StateAction;
            public IntPtr StateData;
            public string URLReference;
            public WinTrustDataProvFlags ProvFlags;
            public WinTrustDataUIContext UIContext;
        }

        private static class NativeMethods
        {
            [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
            internal static extern uint WinVerifyTrust(IntPtr window, ref Guid actionId, ref WinTrustData data);
        }
    }
}
