/*
 * Holds the bootstrapper version and the installer's name and version, each written by
 * XmlSerializer as a child element with the same name as its property.
 */
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
    public class SetupInfo
    {
        [XmlElement("BootstrapperVersion")]
        public string BootstrapperVersion { get; set; }

        [XmlElement("InstallerName")]
        public string InstallerName { get; set; }

        [XmlElement("InstallerVersion")]
        public string InstallerVersion { get; set; }
    }
}
