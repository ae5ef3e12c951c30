using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// An upgrade code this bundle relates to, with the kind of relation (Upgrade, Addon, Detect...).
    /// </summary>
    public class RelatedBundle
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Action")]
        public string Action { get; set; }
    }
}
