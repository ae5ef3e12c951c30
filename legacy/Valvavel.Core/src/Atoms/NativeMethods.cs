using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Text;

namespace Valvavel.Core.Atoms {
    /// <summary>
    /// Nativer Zugriff auf Ini-Files.
    /// </summary>
	internal static class NativeMethods {
        /// <summary>
        /// Liest einen Integerwert aus einem Profilabschnitt
        /// </summary>
		[DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
		public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int iDefault, string lpFileName);

        /// <summary>
        /// Liest einen Profilabschnitt aus.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
        public static extern int GetPrivateProfileSection(string lpAppName, Byte[] lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Gets the private profile section names.
        /// </summary>
        /// <param name="lpReturnedString">The lp returned string.</param>
        /// <param name="nSize">Size of the n.</param>
        /// <param name="lpFileName">Name of the lp file.</param>
        /// <returns></returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
        public static extern int GetPrivateProfileSectionNames(Byte[] lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Liest einen Eintrag aus einem Profilabschnitt aus.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Setzt einen Wert in einem Profilabschnitt
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static extern bool WritePrivateProfileSection(string lpAppName, Byte[] data, string lpFileName);

        /// <summary>
        /// Setzt einen Wert in einem Profilabschnitt
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true, BestFitMapping = false), ResourceExposure(ResourceScope.Machine)]
        [return: MarshalAsAttribute(UnmanagedType.U1)]
        public static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName,string lpString, string lpFileName);
	}
}
