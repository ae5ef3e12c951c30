using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
    /// <summary>
    /// The machine's description in the feedback: operating system, screen, drives and the
    /// security products Windows knows. SetupFeedback.CollectInformation fills the first part,
    /// Initialize the lists.
    /// </summary>
    [XmlType("SystemInfo")]
    public class SetupFeedbackSystemInfo
    {
        [XmlElement("FullOSName")]
        public string FullOSName { get; set; }

        [XmlElement("OSVersion")]
        public string OSVersion { get; set; }

        [XmlElement("OSVersionRegistry")]
        public string OSVersionRegistry { get; set; }

        [XmlElement("OSBit")]
        public string OSBit { get; set; }

        [XmlElement("OSLanguage")]
        public string OSLanguage { get; set; }

        [XmlElement("UniqueId")]
        public string UniqueId { get; set; }

        [XmlElement("MacAddress")]
        public string MacAddress { get; set; }

        [XmlElement("NetworkInterfaceDescription")]
        public string NetworkInterfaceDescription { get; set; }

        [XmlElement("ScreenColorDepth")]
        public string ScreenColorDepth { get; set; }

        [XmlElement("ScreenResolutionX")]
        public string ScreenResolutionX { get; set; }

        [XmlElement("ScreenResolutionY")]
        public string ScreenResolutionY { get; set; }

        [XmlArray("Drives")]
        public List<Drive> Drives { get; set; }

        [XmlArray("SecurityProducts")]
        public List<SecurityProductInfo> SecurityProducts { get; set; }

        /// <summary>
        /// Lists the ready drives and the antivirus, firewall and antispyware products; a source
        /// that cannot be read leaves its list empty.
        /// </summary>
        public void Initialize()
        {
            // Both lists are replaced, so a second Initialize does not add duplicates to earlier
            // results.
            Drives = new List<Drive>();
            SecurityProducts = new List<SecurityProductInfo>();

            foreach (var driveInfo in DriveInfo.GetDrives())
            {
                try
                {
                    // A drive that is not ready, such as an empty card reader, is skipped. Reading
                    // its size or format would throw.
                    if (!driveInfo.IsReady)
                    {
                        continue;
                    }
                    // Sizes are in bytes and use the invariant culture, so the numbers carry no
                    // locale group separators.
                    Drives.Add(new Drive
                    {
                        Name = driveInfo.Name,
                        VolumeLabel = driveInfo.VolumeLabel,
                        Format = driveInfo.DriveFormat,
                        DriveType = driveInfo.DriveType.ToString(),
                        TotalSpace = driveInfo.TotalSize.ToString(CultureInfo.InvariantCulture),
                        FreeSpace = driveInfo.AvailableFreeSpace.ToString(CultureInfo.InvariantCulture)
                    });
                }
                catch (Exception ex)
                {
                    // A failure drops only this drive, and the loop goes on with the next one.
                    InstallationEngine.Log(LogLevel.Verbose, "Drive " + driveInfo.Name + " not read: " + ex.Message);
                }
            }

            foreach (var productType in new[] { "AntiVirusProduct", "FirewallProduct", "AntiSpywareProduct" })
            {
                try
                {
                    // Where the SecurityCenter2 namespace or this class is missing, the query
                    // throws. Only this product type stays empty.
                    using (var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "select * from " + productType))
                    {
                        foreach (ManagementObject product in searcher.Get())
                        {
                            // A null property value becomes an empty string here, not null.
                            SecurityProducts.Add(new SecurityProductInfo
                            {
                                SecurityProductType = productType,
                                ProductName = Convert.ToString(product["displayName"], CultureInfo.InvariantCulture),
                                InstanceGuid = Convert.ToString(product["instanceGuid"], CultureInfo.InvariantCulture)
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    InstallationEngine.Log(LogLevel.Verbose, productType + " not read: " + ex.Message);
                }
            }
        }
    }
}
