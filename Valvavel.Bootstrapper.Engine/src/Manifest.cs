using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// The bootstrapper application data file (BootstrapperApplicationData.xml) that Burn places
    /// beside the bootstrapper application: the bundle's and the packages' display properties.
    /// </summary>
    [XmlRoot("BootstrapperApplicationData", Namespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData")]
    public class Manifest
    {
        public const string FileName = "BootstrapperApplicationData.xml";

        [XmlElement("WixBundleProperties")]
        public ManifestBundle Bundle { get; set; }

        [XmlElement("WixPackageProperties")]
        public Collection<ManifestPackage> Packages { get; } = new Collection<ManifestPackage>();
    }

    public class ManifestBundle
    {
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Sizes are in bytes; the yes/no flags stay text as the file writes them.
    /// </summary>
    public class ManifestPackage
    {
        [XmlAttribute("Package")]
        public string Id { get; set; }

        [XmlAttribute("Vital")]
        public string Vital { get; set; }

        [XmlAttribute("Compressed")]
        public string Compressed { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("Description")]
        public string Description { get; set; }

        [XmlAttribute("DownloadSize")]
        public long DownloadSize { get; set; }

        [XmlAttribute("PackageSize")]
        public long PackageSize { get; set; }

        [XmlAttribute("InstalledSize")]
        public long InstalledSize { get; set; }

        [XmlAttribute("PackageType")]
        public string PackageType { get; set; }

        [XmlAttribute("Permanent")]
        public string Permanent { get; set; }
    }
}
