using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// The bootstrapper application's own payloads.
    /// </summary>
    public class UX
    {
        [XmlElement("Payload")]
        public Collection<Payload> Payloads { get; } = new Collection<Payload>();
    }
}
