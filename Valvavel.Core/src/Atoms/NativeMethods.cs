namespace Valvavel.Core.Atoms
{
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Calls to KERNEL32.DLL
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        #region Public Methods

        /// <summary>
        /// Obtains the integer value associated with a key in the specified section of an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms724344(v=vs.85).aspx
        /// </summary>
        /// <param name="lpAppName">A pointer to a null-terminated string specifying the name of the section containing the key name. If this parameter is NULL, the function copies all section names in the file to the buffer.</param>
        /// <param name="lpKeyName">A pointer to a null-terminated string specifying the name of the key whose value is to be retrieved. If this parameter is NULL, all key names in the section specified by the lpAppName parameter are copied to the buffer.</param>
        /// <param name="iDefault">The default value.</param>
        /// <param name="lpFileName">A pointer to a null-terminated string that specifies the name of the initialization file. If this parameter does not contain a full path to the file, the system searches for the file in the Windows directory.</param>
        /// <returns>
        /// The returned value is the integer equivalent of the string following the specified key name in the specified initialization file. If the key is not found, the return value is the specified default value.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int iDefault, string lpFileName);

        /// <summary>
        /// Retrieves all keys and values in the specified section of an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms724346(v=vs.85).aspx
        /// </summary>
        /// <param name="lpAppName">A pointer to a null-terminated string specifying the name of the section in the initialization file.</param>
        /// <param name="lpReturnedString">A pointer to a buffer that receives the key name and value pairs associated with the named section. The buffer is filled with one or more null-terminated strings; the last string is followed by a second null character.</param>
        /// <param name="nSize">The size of the buffer pointed to by the lpReturnedString parameter, in TCHARs.</param>
        /// <param name="lpFileName">A pointer to a null-terminated string that specifies the name of the initialization file.</param>
        /// <returns>
        /// Returns the number of characters copied to the buffer, not including the terminating null character.
        /// If the buffer is not large enough to contain all the key name and value pairs associated with the named section, the return value is equal to nSize minus two.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int GetPrivateProfileSection(string lpAppName, byte[] lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Retrieves the name of each section in an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms724347(v=vs.85).aspx
        /// </summary>
        /// <param name="lpReturnedString">A pointer to a buffer that receives the section names associated with the named file. The buffer is filled with one or more null-terminated strings; the last string is followed by a second null character.</param>
        /// <param name="nSize">The size of the buffer pointed to by the lpReturnedString parameter, in characters.</param>
        /// <param name="lpFileName">A pointer to a null-terminated string that specifies the name of the initialization file. If this parameter does not contain a full path to the file, Windows searches for the file in the Windows directory.</param>
        /// <returns>
        /// Returns the number of characters copied to the buffer, not including the terminating null character.
        /// If the buffer is not large enough to contain all the section names associated with the specified initialization file, the return value is equal to the nSize parameter minus two.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int GetPrivateProfileSectionNames(byte[] lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Retrieves a string from the specified section in an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms724348(v=vs.85).aspx
        /// </summary>
        /// <param name="lpAppName">A pointer to a null-terminated string specifying the name of the section containing the key name.</param>
        /// <param name="lpKeyName">A pointer to a null-terminated string specifying the name of the key whose associated string is to be retrieved. If this parameter is NULL, all key names in the section specified by the lpAppName parameter are copied to the buffer specified by the lpReturnedString parameter.</param>
        /// <param name="lpDefault">A pointer to a null-terminated default string. If the lpKeyName key cannot be found in the initialization file, GetPrivateProfileString copies the default string to the lpReturnedString buffer. This parameter cannot be NULL.</param>
        /// <param name="lpReturnedString">A pointer to the buffer that receives the retrieved string.</param>
        /// <param name="nSize">The size of the buffer pointed to by the lpReturnedString parameter, in characters.</param>
        /// <param name="lpFileName">A pointer to a null-terminated string that specifies the name of the initialization file.</param>
        /// <returns>
        /// The return value is the number of characters copied to the buffer, not including the terminating null character.
        /// If neither lpAppName nor lpKeyName is NULL and the supplied destination buffer is too small to hold the requested string, the string is truncated and followed by a null character, and the return value is equal to nSize minus one.
        /// If either lpAppName or lpKeyName is NULL and the supplied destination buffer is too small to hold all the strings, the last string is truncated and followed by two null characters. In this case, the return value is equal to nSize minus two.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int GetPrivateProfileString(
            string lpAppName, 
            string lpKeyName, 
            string lpDefault, 
            StringBuilder lpReturnedString, 
            int nSize, 
            string lpFileName);

        /// <summary>
        /// Copies a string into the specified section of an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms725498(v=vs.85).aspx
        /// </summary>
        /// <param name="lpAppName">A pointer to a null-terminated string specifying the name of the section to which the string will be copied. If the section does not exist, it is created. The name of the section is case-independent; the string can be any combination of uppercase and lowercase letters.</param>
        /// <param name="data">A block of null-terminated strings to write in the section</param>
        /// <param name="lpFileName">A pointer to a null-terminated string containing the name of the initialization file.</param>
        /// <returns>
        /// If the function successfully copies the string to the initialization file, the return value is nonzero.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WritePrivateProfileSection(string lpAppName, byte[] data, string lpFileName);

        /// <summary>
        /// Copies a string into the specified section of an initialization file.
        /// http://msdn.microsoft.com/en-us/library/ms725500(v=vs.85).aspx
        /// </summary>
        /// <param name="lpAppName">A pointer to a null-terminated string specifying the name of the section to which the string will be copied. If the section does not exist, it is created. The name of the section is case-independent; the string can be any combination of uppercase and lowercase letters.</param>
        /// <param name="lpKeyName">A pointer to a null-terminated string containing the name of the key to be associated with a string. If the key does not exist in the specified section, it is created. If this parameter is NULL, the entire section, including all entries within the section, is deleted.</param>
        /// <param name="lpString">A pointer to a null-terminated string to be written to the file. If this parameter is NULL, the key pointed to by the lpKeyName parameter is deleted.</param>
        /// <param name="lpFileName">A pointer to a null-terminated string containing the name of the initialization file.</param>
        /// <returns>
        /// If the function successfully copies the string to the initialization file, the return value is nonzero.
        /// </returns>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        #endregion
    }
}
