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
        Successful = 1,
        /// <summary>
        /// The installation was successfull, but a restart is necessary
        /// </summary>
        [EnumMember]
        SuccessfulRestartRequired = 2,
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
        SkippedBecauseRunningProcess = 5,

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
    }
}
