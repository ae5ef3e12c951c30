/*
 * Data-contract enum naming whether an update's setup code is an MSI product, upgrade or bundle
 * code.
 */
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    [DataContract]
    public enum SetupCodeType
    {
        [EnumMember]
        MsiProductCode = 0,
        [EnumMember]
        MsiUpgradeCode = 1,
        [EnumMember]
        WixBundleCode = 2
    }

}
