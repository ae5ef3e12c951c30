/*
 * Plain data classes that XmlSerializer maps to and from setup feedback XML, covering bundle
 * results, security products, drives and shared system info; the attributes pick each element or
 * attribute name. Only BundleInfo and SetupFeedbackCommonData have logic, an Initialize method
 * that fills in starting values.
 */
using System;
using System.Xml.Serialization;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
    public class BundleInfo
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("TargetPath")]
        public string TargetPath { get; set; }

        [XmlElement("BundleVersion")]
        public string BundleVersion { get; set; }

        [XmlElement("InstallResult")]
        public string InstallResult { get; set; }

        [XmlElement("InstallMode")]
        public string InstallMode { get; set; }

        [XmlElement("SetupType")]
        public int SetupType { get; set; }

        [XmlElement("ErrorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// With no Xml attribute, default serialization writes this as an element named BundleTag.
        /// </summary>
        public BundleTag BundleTag { get; set; }
        /// <summary>
        /// A null bundleInfo leaves every property unchanged; otherwise the result, mode and error
        /// start as "unknown" until real values are set, while TargetPath, SetupType and BundleTag
        /// are left as they were.
        /// </summary>
        public void Initialize(ManifestBundle bundleInfo, string bundleVersion)
        {
            if (bundleInfo != null)
            {
                this.Name = bundleInfo.DisplayName;
                this.BundleVersion = bundleVersion;
                this.InstallResult = "unknown";
                this.InstallMode = "unknown";
                this.ErrorMessage = "unknown";
            }
        }
    }

    /// <summary>
    /// XmlType renames the type in the XML, and every property is written as an attribute, not an
    /// element.
    /// </summary>
    [XmlType("SecurityProduct")]
    public class SecurityProductInfo
    {
        [XmlAttribute("Type")]
        public string SecurityProductType { get; set; }

        [XmlAttribute("ProductName")]
        public string ProductName { get; set; }

        [XmlAttribute("InstanceGuid")]
        public string InstanceGuid { get; set; }
    }

    [XmlType("Drive")]
    public class Drive
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("VolumeLabel")]
        public string VolumeLabel { get; set; }

        [XmlAttribute("Format")]
        public string Format { get; set; }

        /// <summary>
        /// The property is written as the attribute "Type", not "DriveType".
        /// </summary>
        [XmlAttribute("Type")]
        public string DriveType { get; set; }

        /// <summary>
        /// Sizes are strings, so their units and format are whatever the caller puts in.
        /// </summary>
        [XmlAttribute("TotalSpace")]
        public string TotalSpace { get; set; }

        [XmlAttribute("FreeSpace")]
        public string FreeSpace { get; set; }
    }

    public class AdvancedSystemInformation
    {

    }

    public class SetupFeedbackCommonData
    {
        [XmlElement("SystemInfo")]
        public SetupFeedbackSystemInfo SystemInfo { get; set; }

        /// <summary>
        /// Stores the given reference as is; null is accepted.
        /// </summary>
        public void Initialize(SetupFeedbackSystemInfo sysInfo)
        {
            this.SystemInfo = sysInfo;
        }
    }
}
