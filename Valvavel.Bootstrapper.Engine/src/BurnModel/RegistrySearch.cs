using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// One registry search from the manifest. Only Id and Variable are kept.
    /// </summary>
    public class RegistrySearch
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Variable")]
        public string Variable { get; set; }
    }
}
