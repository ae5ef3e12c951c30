using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// An enumeration which indicates the amount of histories to load
    /// </summary>
    [DataContract]
    public enum HistoryAmount
    {
        /// <summary>
        /// Load all histories
        /// </summary>
        [EnumMember]
        All = 0,
        /// <summary>
        /// Load histories with just one major version. no matter which
        /// </summary>
        [EnumMember]
        OneMajor = 1,
        /// <summary>
        /// Load histories with the current major version.
        /// </summary>
        [EnumMember]
        CurrentMajor = 2
    }
}
