using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Values: RequiresUserInteraction, AutomaticInstallation
    /// </summary>
    [DataContract]
    public enum UserInteraction
    {
        /// <summary>
        /// The update requires user interaction
        /// </summary>
        [EnumMember]
        RequiresUserInteraction = 0,
        /// <summary>
        /// Automatic installation
        /// </summary>
        [EnumMember]
        AutomaticInstallation = 1
    }
}
