using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Members are sent by name over WCF, so renaming one breaks clients; Unknown = 0 is the value
    /// an unset field holds.
    /// </summary>
    [DataContract]
    public enum UpdateState
    {
        /// <summary>
        /// Update is unknown
        /// </summary>
        [EnumMember]
        Unknown = 0,
        /// <summary>
        /// Update is in download phase
        /// </summary>
        [EnumMember]
        Downloading = 1,
        /// <summary>
        /// Update is downloaded
        /// </summary>
        [EnumMember]
        Downloaded = 2,
        /// <summary>
        /// Update is ready to install
        /// </summary>
        [EnumMember]
        ReadyToInstall = 3,
        /// <summary>
        /// Is not installable (because of broken dependencies etc).
        /// </summary>
        [EnumMember]
        NotInstallable = 4,
        /// <summary>
        /// Update is currently installing
        /// </summary>
        [EnumMember]
        Installing = 5,
        /// <summary>
        /// Update was installed
        /// </summary>
        [EnumMember]
        Installed = 6,
        /// <summary>
        /// Update installation failed
        /// </summary>
        [EnumMember]
        InstallationFailed = 7,
        /// <summary>
        /// Update was skipped (major version change, running process, admin mode)
        /// </summary>
        [EnumMember]
        Skipped = 8,
        /// <summary>
        /// Update failed too often and is not processed again
        /// </summary>
        [EnumMember]
        UnprocessableUpdateDetected = 9
    }
}
