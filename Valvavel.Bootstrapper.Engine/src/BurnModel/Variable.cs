using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// A bundle variable as the manifest declares it.
    /// </summary>
    public class Variable
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }
    }
}
