using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// How the bundle registers itself; Tag is the bundle's tag text (see <see cref="BundleTag"/>).
    /// </summary>
    public class Registration
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlAttribute("Version")]
        public string Version { get; set; }

        [XmlAttribute("Tag")]
        public string Tag { get; set; }
    }
}
