using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// An Exe, Msi or Msp package of the chain.
    /// </summary>
    public class Package
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        /// <summary>
        /// Only exe packages carry install arguments; for the others this stays empty.
        /// </summary>
        [XmlAttribute("InstallArguments")]
        public string InstallArguments { get; set; } = string.Empty;

        [XmlElement("MsiProperty")]
        public Collection<MsiProperty> MsiProperties { get; } = new Collection<MsiProperty>();
    }
}
