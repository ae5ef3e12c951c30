/*
 * Serializable data contract that pairs an Update with its UpdateState and an error message.
 */
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common
{
    [DataContract]
    public struct InstallationState
    {
        [DataMember]
        public Update Update { get; set; }

        [DataMember]
        public UpdateState Status { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
