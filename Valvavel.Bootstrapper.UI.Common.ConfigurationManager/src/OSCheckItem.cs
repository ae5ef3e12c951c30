using System.Runtime.CompilerServices;

namespace Valvavel.Bootstrapper.UI.Common.ConfigurationManager
{
    #region OSCheckItem

    /// <summary>
    /// Describes an operating system requirement check.
    /// </summary>
    public struct OSCheckItem
    {
        /// <summary>
        /// The Windows version that is checked.
        /// </summary>
        public WindowsVersion OSVersion { get; set; }

        /// <summary>
        /// The service pack level that is checked.
        /// </summary>
        public int ServicePackLevel { get; set; }

        /// <summary>
        /// The kind of check.
        /// </summary>
        public ScoutType ScoutType { get; set; }

        /// <summary>
        /// The message shown when the check fails.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    #endregion //OSCheckItem

    #region WindowsVersion

    /// <summary>
    /// An enumeration of values that indicates the Windows version
    /// </summary>
    public enum WindowsVersion
    {
        /// <summary>
        /// Unknown OS.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Windows XP
        /// </summary>
        WindowsXP = 1,

        /// <summary>
        /// Windows Server 2003
        /// </summary>
        Windows2003 = 2,

        /// <summary>
        /// Windows Vista
        /// </summary>
        WindowsVista = 3,

        /// <summary>
        /// Windows Server 2008
        /// </summary>
        Windows2008 = 4,

        /// <summary>
        /// Windows Server 2008 R2
        /// </summary>
        Windows2008R2 = 5,

        /// <summary>
        /// Windows 7
        /// </summary>
        Windows7 = 6,

        /// <summary>
        /// Windows 8
        /// </summary>
        Windows8 = 7,

        /// <summary>
        /// Windows Server 2012
        /// </summary>
        Windows2012 = 8,

        /// <summary>
        /// Windows 10.
        /// </summary>
        Windows10 = 9,

        /// <summary>
        /// Windows 10 server.
        /// </summary>
        Windows10Server = 10,
    }

    #endregion //WindowsVersion
}
