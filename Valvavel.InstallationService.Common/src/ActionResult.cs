using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Contains the result of an installation step.
    /// </summary>
    [DataContract]
    public enum ActionResult
    {
        /// <summary>
        /// Task is still running
        /// </summary>
        [EnumMember]
        Running = 0,
        /// <summary>
        /// The installation was run successfully.
        /// </summary>
        [EnumMember]
        Ok = 1,
        /// <summary>
        /// The installation was successfull, but a restart is necessary
        /// </summary>
        [EnumMember]
        RebootRequiered = 2,
        /// <summary>
        /// The installation was canceled
        /// </summary>
        [EnumMember]
        Canceled = 3,
        /// <summary>
        /// The installation fails
        /// </summary>
        [EnumMember]
        Failed = 4,
        /// <summary>
        /// The installation step was skipped because a process was already running
        /// </summary>
        [EnumMember]
        ProcessRunning = 5,

        /// <summary>
        /// already installed (because of a MultipleSetup)
        /// </summary>
        [EnumMember]
        AlreadyInstalled = 6,
        /// <summary>
        /// The installation fails because admin mode is active
        /// </summary>
        [EnumMember]
        AdminModeActive = 7,
        /// <summary>
        /// The installation was not run because the update failed too often
        /// </summary>
        [EnumMember]
        Unnecessary = 8,
        /// <summary>
        /// The update was skipped because it changes the installed major version
        /// </summary>
        [EnumMember]
        MajorSkipped = 9,
        /// <summary>
        /// The update must be installed by the administrator (managed admin mode)
        /// </summary>
        [EnumMember]
        UpdateNotInstallableByClient = 10,
    }
}
