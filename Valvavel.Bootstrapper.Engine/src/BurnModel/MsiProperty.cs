using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// One MsiProperty element of the manifest. Only Id and Value are read.
    /// </summary>
    public class MsiProperty
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
