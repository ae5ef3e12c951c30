using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Values: UpdateAllowed, NoUpdateGuarantee, NoUpdateService
    /// </summary>
    [DataContract]
    public enum UpdateRight
    {
        /// <summary>
        /// Full product-support and full patching capabilities
        /// </summary>
        [EnumMember]
        UpdateAllowed = 0,
        /// <summary>
        /// Full product-support, but no patching guaranteed
        /// </summary>
        [EnumMember]
        NoUpdateGuarantee = 1,
        /// <summary>
        /// No product-support and no patching
        /// </summary>
        [EnumMember]
        NoUpdateService = 2
    }
}
