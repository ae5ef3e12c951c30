using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
    /// <summary>
    /// Serialized as an XML element named Package, so the report's element name stays the same even
    /// if this class is renamed.
    /// </summary>
    [XmlType("Package")]
    public class SetupFeedbackPackage
    {
        #region Properties
        /// <summary>
        /// get or set name of the package
        /// </summary>
        [XmlAttribute("Name")]
        public string Id { get; set; }

        /// <summary>
        /// Vital package
        /// </summary>
        [XmlAttribute("Vital")]
        public string Vital { get; set; }

        /// <summary>
        /// Compressed package
        /// </summary>
        [XmlAttribute("Compressed")]
        public string Compressed { get; set; }

        /// <summary>
        /// Visible text in the install list
        /// </summary>
        [XmlAttribute("Text")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Description of the package
        /// </summary>
        [XmlAttribute("Description")]
        public string Description { get; set; }

        /// <summary>
        /// The size to download
        /// </summary>
        [XmlAttribute("DownloadSize")]
        public long DownloadSize { get; set; }
        /// <summary>
        /// The size of the package on the disk
        /// </summary>
        [XmlAttribute("PackageSize")]
        public long PackageSize { get; set; }
        /// <summary>
        /// The size of the package after installation
        /// </summary>
        [XmlAttribute("InstalledSize")]
        public long InstalledSize { get; set; }
        /// <summary>
        /// The type of package
        /// </summary>
        [XmlAttribute("PackageType")]
        public string PackageType { get; set; }

        /// <summary>
        /// Package is permanent
        /// </summary>
        [XmlAttribute("Permanent")]
        public string Permanent { get; set; }

        /// <summary>
        /// Get or set installation status
        /// </summary>
        [XmlAttribute("State")]
        public string State { get; set; }

        /// <summary>
        /// Get or set installation result
        /// </summary>
        [XmlAttribute("Result")]
        public string Result { get; set; }

        /// <summary>
        /// get or set user action (install, repair, uninstall ...)
        /// </summary>
        [XmlAttribute("Action")]
        public string Action { get; set; }

        /// <summary>
        /// Get or set requested state
        /// </summary>
        [XmlAttribute("Requested")]
        public string Requested { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Copies the manifest-derived fields only; State, Result, Action and Requested are left
        /// untouched and must be set after the run.
        /// </summary>
        public void Initialize(ManifestPackage package)
        {
            // A null package leaves every property as it was, with no exception, so callers may
            // get an entry with no Id.
            if (package != null)
            {
                // Id is written to the XML as the Name attribute, not Id.
                Id = package.Id;
                Vital = package.Vital;
                Compressed = package.Compressed;
                // DisplayName is written as the Text attribute, the string shown in the install
                // list.
                DisplayName = package.DisplayName;
                Description = package.Description;
                // The sizes are value types, so they always appear as attributes, 0 when never
                // set.
                DownloadSize = package.DownloadSize;
                PackageSize = package.PackageSize;
                InstalledSize = package.InstalledSize;
                PackageType = package.PackageType;
                Permanent = package.Permanent;
            }
        }
        #endregion

    }
}
