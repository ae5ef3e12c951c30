/*
 * Data-contract enum naming an update's package kind: MSI, MSP patch or bundle.
 */
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    [DataContract]
    public enum SetupType
    {
        [EnumMember]
        Msi = 0,
        [EnumMember]
        MspPatch = 1,
        [EnumMember]
        Bundle = 2
    }

}
