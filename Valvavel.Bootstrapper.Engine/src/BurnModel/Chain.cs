using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.BurnModel
{
    /// <summary>
    /// The manifest's package chain, split by package element name.
    /// </summary>
    public class Chain
    {
        /// <summary>
        /// Each package element goes into the list for its element name. Other elements inside the
        /// chain are not read into any list.
        /// </summary>
        [XmlElement("ExePackage")]
        public Collection<Package> ExePackages { get; } = new Collection<Package>();

        [XmlElement("MsiPackage")]
        public Collection<Package> MsiPackages { get; } = new Collection<Package>();

        [XmlElement("MspPackage")]
        public Collection<Package> MspPackages { get; } = new Collection<Package>();
    }
}
