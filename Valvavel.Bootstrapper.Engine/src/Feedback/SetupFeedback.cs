/*
 * Builds an XML-serializable setup feedback report, plus two separate exports: recent Windows
 * event log entries and a regedit dump of one registry key. SetupFeedback is the root object. Its
 * Initialize first gathers machine details into CommonData. When a bundle manifest is given, it
 * then fills the header and the per-package bootstrapper data from that manifest and from engine
 * variables. Later, RefreshData and ModifyPackage update this tree in place, so both rely on
 * Initialize having run with a non-null manifest. EventLogData and RegistryExporter each write
 * their own file and log failures instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Xml.Serialization;
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using ServiceProcess = System.ServiceProcess;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
	/// <summary>
	/// Serialized as the EventLogData root, with the System and Application entries as two separate
	/// arrays. The lists are filled only by ExportToXml, so a freshly constructed instance holds
	/// nulls.
	/// </summary>
	[XmlRoot("EventLogData")]
	public class EventLogData
	{
		[XmlArray("ApplicationEntries")]
		public List<EventLogEntryItem> ApplicationEntries { get; private set; }
		[XmlArray("SystemEntries")]
		public List<EventLogEntryItem> SystemEntries { get; private set; }

		/// <summary>
		/// Collects the System log and then the Application log, keeping only entries written at or
		/// after startTime. It then serializes this instance to fileName. A missing or empty list
		/// is logged but does not stop the file from being written.
		/// </summary>
		public void ExportToXml(string fileName, DateTime startTime)
		{
			this.SystemEntries = GetWinEventLogEntries("System", startTime);
			this.ApplicationEntries = GetWinEventLogEntries("Application", startTime);

			if (this.SystemEntries == null || this.SystemEntries.Count() == 0)
			{
				InstallationEngine.Log(LogLevel.Standard, "No System EventLog entries collected");
			}

			if (this.ApplicationEntries == null || this.ApplicationEntries.Count() == 0)
			{
				InstallationEngine.Log(LogLevel.Standard, "No Application EventLog entries collected");
			}

			InstallationEngine.Log(LogLevel.Standard, "Creating XML with EventLog entries");
			// Serializer and file errors are caught and logged at error level, so a failed export
			// never reaches the caller.
			try
			{
				var serializer = new XmlSerializer(typeof(EventLogData));
				// FileMode.Create truncates an existing file of the same name, so a repeated
				// export with the same name replaces the earlier dump.
				using (var ws = new FileStream(fileName, FileMode.Create))
				{
					serializer.Serialize(ws, this);
				}
				InstallationEngine.Log(LogLevel.Standard, "Created successfully");
			}
			catch (Exception ex)
			{
				InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error while creating XML with EventLog entries: " + ex.Message);
			}
		}

		/// <summary>
		/// Returns the log's entries written at or after startTime, sorted oldest first, as
		/// serializable copies. Any failure, such as an unknown log name or missing access rights,
		/// is logged and yields null rather than an empty list. Callers must therefore check for
		/// both.
		/// </summary>
		public static List<EventLogEntryItem> GetWinEventLogEntries(string logName, DateTime startTime)
		{
			try
			{
				InstallationEngine.Log(LogLevel.Standard, "Collecting EventLog entries: " + logName);
				using (EventLog eventLog = new EventLog(logName))
				{
					if (eventLog != null)
					{
						// The time filter runs before the copies are made, so only matching
						// entries are converted. For example, with startTime at 10:00, an entry
						// written exactly at 10:00 is kept because CompareTo returns 0.
						return eventLog
							.Entries
							.OfType<EventLogEntry>()
							.Where(x => x.TimeWritten.CompareTo(startTime) >= 0)
							.Select(x => new EventLogEntryItem(x))
							.ToList()
							.OrderBy(x => x.TimeWritten)
							.ToList();
					}
				}
			}
			catch (Exception ex)
			{
				InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error while collecting EventLog entries: " + ex.Message);
			}

			return null;
		}
	}

	/// <summary>
	/// Flat copy of one event log entry with only the fields the XML needs, so the live
	/// EventLogEntry does not have to be serialized.
	/// </summary>
	[XmlRoot("EventLogEntry")]
	public class EventLogEntryItem
	{
		[XmlElement("MachineName")]
		public string MachineName { get; set; }
		[XmlElement("Source")]
		public string Source { get; set; }
		[XmlElement("Message")]
		public string Message { get; set; }
		[XmlElement("Site")]
		public string Site { get; set; }
		[XmlElement("TimeWritten")]
		public DateTime TimeWritten { get; set; }

		/// <summary>
		/// The parameterless constructor is required by XmlSerializer to create instances.
		/// </summary>
		public EventLogEntryItem() { }

		public EventLogEntryItem(EventLogEntry entry)
		{
			// A null entry leaves every field at its default, giving an item with null strings and
			// DateTime.MinValue.
			if (entry == null)
			{
				return;
			}

			this.MachineName = entry.MachineName;
			this.Message = entry.Message;
			// Site is written only when present, and as its string form, because the component
			// site object itself cannot be serialized.
			if (entry.Site != null)
			{
				this.Site = entry.Site.ToString();
			}
			this.Source = entry.Source;
			this.TimeWritten = entry.TimeWritten;
		}
	}

    /// <summary>
    /// Header of the report: a fixed feedback type, a UTC creation time, a per-report identifier
    /// and nested sender and product details.
    /// </summary>
    [XmlType("FeedbackHeader")]
    public class GeneralInfo
    {
        [XmlElement("FeedbackType")]
        public string FeedbackType
        {
            get;
            set;
        }

        [XmlElement("Timestamp")]
        public string Timestamp
        {
            get;
            set;
        }

        [XmlElement("Guid")]
        public string Guid
        {
            get;
            set;
        }

        [XmlElement("SenderInfo")]
        public SenderInfo SenderInformation
        {
            get;
            set;
        }

        public void Initialize(System.Guid identifier, string product, string version)
        {
            this.FeedbackType = "BootstrapperFeedback";
            // The "s" format yields a sortable ISO 8601 value with no zone suffix, such as
            // 2000-01-31T14:05:09. The time is taken in UTC, and the invariant culture keeps the
            // separators fixed.
            this.Timestamp = DateTime.UtcNow.ToString("s", System.Globalization.CultureInfo.InvariantCulture);
            this.Guid = identifier.ToString();
            // Creating SenderInformation also builds its nested product info, so one Initialize
            // call fills the whole header chain.
            this.SenderInformation = new SenderInfo();
            this.SenderInformation.Initialize(product, version);
        }
    }

    [XmlType("SenderInfo")]
    public class SenderInfo
    {
        [XmlElement("ProductInfo")]
        public GeneralProductInfo GeneralProductInformation
        {
            get;
            set;
        }

        public void Initialize(string product, string version)
        {
            this.GeneralProductInformation = new GeneralProductInfo();
            this.GeneralProductInformation.Initialize(product, version);
        }
    }

    /// <summary>
    /// Product block of the header. Apart from name and version, Initialize sets every field to a
    /// fixed placeholder.
    /// </summary>
    [XmlType("ProductInfo")]
    public class GeneralProductInfo
    {
        [XmlElement("Product")]
        public string Product
        {
            get;
            set;
        }

        [XmlElement("ProductEx")]
        public string ProductExtension
        {
            get;
            set;
        }

        [XmlElement("ProductName")]
        public string ProductName
        {
            get;
            set;
        }

        [XmlElement("Version")]
        public string Version
        {
            get;
            set;
        }

        [XmlElement("SystemId")]
        public string SystemId
        {
            get;
            set;
        }

        [XmlElement("Components")]
        public string Components
        {
            get;
            set;
        }

        [XmlElement("Application")]
        public string Application
        {
            get;
            set;
        }

        [XmlElement("PlusVersion")]
        public string PlusVersion
        {
            get;
            set;
        }

        [XmlElement("UpdateVersion")]
        public string UpdateVersion
        {
            get;
            set;
        }

        [XmlElement("OfficeMode")]
        public string OfficeMode
        {
            get;
            set;
        }

        [XmlElement("ProVersion")]
        public string ProVersion
        {
            get;
            set;
        }

        [XmlElement("PremiumVersion")]
        public string PremiumVersion
        {
            get;
            set;
        }

        [XmlElement("DemoVersion")]
        public string DemoVersion
        {
            get;
            set;
        }

        public void Initialize(string product, string version)
        {
            this.ProductName = product;
            this.Version = version;
            // Chained assignment: Product and Application both receive the same five-character
            // placeholder, and the flag fields below share "0".
            this.Product = this.Application = "00000";
            this.ProductExtension = "0000";
            this.SystemId = this.Components = string.Empty;
            this.PlusVersion = this.UpdateVersion = this.OfficeMode = this.ProVersion = this.PremiumVersion = this.DemoVersion = "0";
        }
    }

    /// <summary>
    /// Bootstrapper part of the report: setup tool versions, bundle info with its target path, one
    /// entry per manifest package, and remember-property patterns. The patterns list is always
    /// created empty here.
    /// </summary>
    [XmlType("BootstrapperFeedback")]
    public class SetupFeedbackBootstrapperData
    {
        [XmlElement("SetupInfo")]
        public SetupInfo SetupInfo
        {
            get;
            set;
        }

        [XmlElement("BundleInfo")]
        public BundleInfo ProductInfo
        {
            get;
            set;
        }

        [XmlArray("Packages")]
        public List<SetupFeedbackPackage> Packages
        {
            get;
            set;
        }

        public List<SetupFeedbackRememberPropertyPattern> RememberPropertyPatternInfo
        {
            get;
            set;
        }

        /// <summary>
        /// All collections are created before the manifest check, so Packages and the pattern list
        /// are never null after this call, even when manifest is null.
        /// </summary>
        public void Initialize(Manifest manifest)
        {
            this.Packages = new List<SetupFeedbackPackage>();
            this.ProductInfo = new BundleInfo();
            this.RememberPropertyPatternInfo = new List<SetupFeedbackRememberPropertyPattern>();

            // Without a manifest, ProductInfo stays uninitialized and Packages stays empty, but
            // SetupInfo and TargetPath below are still filled.
            if (manifest != null)
            {
                this.ProductInfo.Initialize(manifest.Bundle, InstallationEngine.GetVariable("WixBundleVersion").ToString());
                foreach (var package in manifest.Packages)
                {
                    SetupFeedbackPackage packageInfo = new SetupFeedbackPackage();
                    packageInfo.Initialize(package);
                    this.Packages.Add(packageInfo);
                }
            }

            // BootstrapperVersion comes from the running assembly, while the installer name and
            // version come from engine variables.
            this.SetupInfo = new SetupInfo
            {
                BootstrapperVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                InstallerName = InstallationEngine.GetVariable("InstallerName").ToString(),
                InstallerVersion = InstallationEngine.GetVariable("InstallerVersion").ToString()
            };

            // A missing INSTALLDIR variable becomes an empty string, so TargetPath is never null.
            var instDir = InstallationEngine.GetVariable("INSTALLDIR");
            this.ProductInfo.TargetPath = instDir == null ? string.Empty : instDir.ToString();
        }

        /// <summary>
        /// Re-reads the target directory after the launch action is known. A Layout run copies the
        /// bundle to a layout folder instead of installing, so that folder is the relevant target.
        /// </summary>
        public void SetTargetPath(LaunchAction action)
        {
            string variableName = "INSTALLDIR";
            if(action == LaunchAction.Layout)
            {
                variableName = "WixBundleLayoutDirectory";
            }
            var instDir =  InstallationEngine.GetVariable(variableName);
            this.ProductInfo.TargetPath = instDir == null ? string.Empty : instDir.ToString();
        }

        /// <summary>
        /// Updates one named field on every package whose Id equals packageId. Duplicate ids are
        /// all updated, and an unmatched id changes nothing.
        /// </summary>
        public void ModifyPackage(string packageId, string fieldName, string value)
        {
            // A null or empty field name is ignored silently, before any package is examined.
            if (string.IsNullOrEmpty(fieldName))
            {
                return;
            }

            foreach (var package in this.Packages)
            {
                if (package.Id == packageId)
                {
                    // Field names are compared lowercased, so "State", "STATE" and "state" all set
                    // State. Unknown names fall to the default case and change nothing.
                    switch (fieldName.ToLower(CultureInfo.CurrentCulture))
                    {
                        case "state":
                            package.State = value;
                            break;
                        case "result":
                            package.Result = value;
                            break;
                        case "action":
                            package.Action = value;
                            break;
                        case "requested":
                            package.Requested = value;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Dumps one registry key to a .reg file by running regedit. It does nothing unless AllowExport
    /// is set.
    /// </summary>
    public class RegistryExporter
    {
		/// <summary>
		/// Placeholder {0} is the local timestamp and {1} the file id with dots replaced by
		/// underscores.
		/// </summary>
		private const string _regDumpFileNameFormat = "regdump_{0}_{1}.reg";
		private bool _allowExport;
		private string _registryKey = @"HKEY_CLASSES_ROOT\Installer\Dependencies";
        private string _exportPath = string.Empty;

        /// <summary>
        /// The default export folder is the directory of the executing assembly. Both constructors
        /// set it, because the second one chains to this one.
        /// </summary>
        public RegistryExporter()
        {
            ExportPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

		public RegistryExporter(bool allowExport, string registryKey) : this()
		{
			_allowExport = allowExport;
			_registryKey = registryKey;
		}

		public bool AllowExport
        {
            get { return this._allowExport; }
            set { this._allowExport = value; }
        }

        public string ExportPath
        {
            get { return this._exportPath; }
            set { this._exportPath = value; }
        }

		/// <summary>
		/// Writes a timestamped dump of the configured key for fileId. An empty or null fileId is
		/// logged but produces no file. Process failures are logged at error level.
		/// </summary>
		public void ExportState(string fileId)
		{
			if(!AllowExport)
			{
				return;
			}

			InstallationEngine.Log(LogLevel.Standard, "Create registry dump for: " + fileId);
			if (!string.IsNullOrEmpty(fileId))
			{
				try
				{
					// Example: fileId "Pkg.Core" gives regdump_<yyyyMMdd_HHmmssfff>_Pkg_Core.reg.
					// The millisecond part keeps repeated dumps for the same id apart.
					string fileName = string.Format(CultureInfo.InvariantCulture, _regDumpFileNameFormat, DateTime.Now.ToString("yyyyMMdd_HHmmssfff", CultureInfo.InvariantCulture), fileId.Replace(".", "_"));
					// Any embedded quotes are stripped and the whole value is wrapped in one pair.
					// A path containing spaces therefore reaches regedit as a single argument.
					var file = @"""" + Path.Combine(ExportPath, fileName).Replace("\"", string.Empty) + @"""";
					var path = @"""" + (_registryKey ?? string.Empty).Replace("\"", string.Empty) + @"""";
					using (var p = new Process())
					{
						p.StartInfo.UseShellExecute = false;
						// regedit's /e switch exports the given key, including its subkeys, to the
						// named file.
						var arguments = string.Format(CultureInfo.InvariantCulture, "/e {0} {1}", file, path);
						p.StartInfo = new ProcessStartInfo("regedit.exe", arguments);
						p.Start();
						// Waiting blocks the caller until the export has finished, so the file is
						// complete once this method returns.
						p?.WaitForExit();
					}
				}
				catch (Exception ex)
				{
					InstallationEngine.Log(LogLevel.Error, "Error when exporting registry:" + ex.Message);
				}
			}
		}
    }

    /// <summary>
    /// Records whether a named remembered property changed. Instances are only ever held in
    /// SetupFeedbackBootstrapperData's pattern list.
    /// </summary>
    [XmlType("RememberPropertyInfo")]
    public class SetupFeedbackRememberPropertyPattern
    {
        [XmlElement("PropertyName")]
        public string PropertyName
        {
            set;
            get;
        }

        [XmlElement("IsPropertyChanged")]
        public bool IsPropertyChanged
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Wrapper that places the bootstrapper data under a FeedbackData element of the report.
    /// </summary>
    public class SetupFeedbackFeedbackData
    {
        [XmlElement("BootstrapperFeedback")]
        public SetupFeedbackBootstrapperData BootstrapperData
        {
            get;
            set;
        }

        public void Initialize(Manifest manifest)
        {
            this.BootstrapperData = new SetupFeedbackBootstrapperData();
            this.BootstrapperData.Initialize(manifest);
        }
    }

    /// <summary>
    /// Root of the feedback XML, with a version attribute, header, common machine data and feedback
    /// data.
    /// </summary>
    [XmlRoot("FeedbackInfo")]
    public class SetupFeedback
    {
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlElement("FeedbackHeader")]
        public GeneralInfo GeneralInformation
        {
            get;
            set;
        }

        [XmlElement("CommonData")]
        public SetupFeedbackCommonData CommonData
        {
            get;
            set;
        }

        [XmlElement("FeedbackData")]
        public SetupFeedbackFeedbackData FeedbackData
        {
            get;
            set;
        }

        /// <summary>
        /// CollectInformation runs before the manifest check, so CommonData is filled even without
        /// a manifest. GeneralInformation is always created but only initialized when a manifest is
        /// given, and FeedbackData then stays null.
        /// </summary>
        public void Initialize(Manifest manifest)
        {
            this.Version = "2.0";

            this.CollectInformation();

            this.GeneralInformation = new GeneralInfo();

            if (manifest != null)
            {
                // A new Guid per call gives each report its own identifier, separate from the
                // persistent machine id read in GetUniqueID.
                this.GeneralInformation.Initialize(Guid.NewGuid(), manifest.Bundle.DisplayName, InstallationEngine.GetVariable("WixBundleVersion").ToString());
                this.FeedbackData = new SetupFeedbackFeedbackData();
                this.FeedbackData.Initialize(manifest);
            }
        }

        /// <summary>
        /// Needs FeedbackData, so it must follow an Initialize call that received a manifest.
        /// </summary>
        public void RefreshData(LaunchAction action)
        {
            this.FeedbackData.BootstrapperData.SetTargetPath(action);
        }

        /// <summary>
        /// Gathers OS, language, screen and machine-id details into a SetupFeedbackSystemInfo and
        /// stores it as CommonData. Registry and WMI failures fall back to "unknown" or an empty
        /// name, so those parts never abort the collection.
        /// </summary>
        public void CollectInformation()
        {
            InstallationEngine.Log(LogLevel.Standard, "GetOS");
            OperatingSystem os = Environment.OSVersion;
            InstallationEngine.Log(LogLevel.Standard, "Get OS version");
            Version versionInfo = os.Version;
            string currentVersion = "unknown";
            string currentBuild = "unknown";
            try
            {
                // GetValue returns the supplied default when the value is missing and null when
                // the key is missing. The ?? covers the missing-key case.
                currentVersion = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "unknown") ?? "unknown";
                currentBuild = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "unknown") ?? "unknown";
            }
            catch (Exception)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception catched");
            }
            InstallationEngine.Log(LogLevel.Standard, "Get OS bit");
            var osBit = Environment.Is64BitOperatingSystem ? "64" : "32";
            string osFullName = string.Empty;
            InstallationEngine.Log(LogLevel.Standard, "Get OS name");
            try
            {
                // WMI is queried for the operating system caption. If several objects are
                // returned, the caption of the last one wins.
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
                {
                    foreach (ManagementObject managementObject in mos.Get())
                    {
                        if (managementObject["Caption"] != null)
                        {
                            osFullName = managementObject["Caption"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception catched");
            }
            InstallationEngine.Log(LogLevel.Standard, "Get service pack level");
            // An unset ServicePackLevel counts as 0, which leaves the service pack text out of
            // both version strings below.
            var servicePack = InstallationEngine.GetVariable("ServicePackLevel") == null ? 0 : int.Parse(InstallationEngine.GetVariable("ServicePackLevel").ToString(), CultureInfo.InvariantCulture);
            InstallationEngine.Log(LogLevel.Standard, "Get unique id");
            var uniqueId = GetUniqueID();
            // Example: OS version 10.0 build 19045 with service pack 0 gives OSVersion "10.0
            // (Build 19045)". With service pack 2, the text " Service Pack 2" is inserted before
            // the build.
            var systemInfo = new SetupFeedbackSystemInfo
            {
                FullOSName = osFullName + " - " + osBit + "Bit",
                OSVersion = versionInfo.Major + "." + versionInfo.Minor + (servicePack > 0 ? " Service Pack " + servicePack : "") + " (Build " + versionInfo.Build + ")",
                OSVersionRegistry = currentVersion + (servicePack > 0 ? " Service Pack " + servicePack : "") + " (Build " + currentBuild + ")",
                OSBit = osBit,
                UniqueId = uniqueId,
                MacAddress = string.Empty,
                NetworkInterfaceDescription = string.Empty
            };

            InstallationEngine.Log(LogLevel.Standard, "Get OS language");
            systemInfo.OSLanguage = System.Globalization.CultureInfo.InstalledUICulture.DisplayName;
            InstallationEngine.Log(LogLevel.Standard, "Get primary screen info");
            // Only the primary screen is measured. Its color depth and bounds are stored as
            // invariant-culture strings.
            systemInfo.ScreenColorDepth = Screen.PrimaryScreen.BitsPerPixel.ToString(CultureInfo.InvariantCulture);
            systemInfo.ScreenResolutionX = Screen.PrimaryScreen.Bounds.Width.ToString(CultureInfo.InvariantCulture);
            systemInfo.ScreenResolutionY = Screen.PrimaryScreen.Bounds.Height.ToString(CultureInfo.InvariantCulture);

            InstallationEngine.Log(LogLevel.Standard, "Initialize systemInfo");
            systemInfo.Initialize();

            InstallationEngine.Log(LogLevel.Standard, "Create CommonData");
            this.CommonData = new SetupFeedbackCommonData();
            InstallationEngine.Log(LogLevel.Standard, "Initialize CommonData");
            this.CommonData.Initialize(systemInfo);
        }

        /// <summary>
        /// Returns the machine's persistent feedback id stored in the registry and creates one on
        /// first use. If the read fails, it generates and tries to store a new id. If the store
        /// fails, the new id is returned anyway, so the next run produces a different one.
        /// </summary>
        private static string GetUniqueID()
        {
            var uniqueid = string.Empty;
            try
            {
                uniqueid = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Gemeinsame Dateien", "FeedbackGUID", string.Empty);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception catched: " + ex.Message);
            }

            if (!string.IsNullOrEmpty(uniqueid))
            {
                return uniqueid;
            }

            // The "D" format gives 32 hex digits grouped by hyphens, without braces.
            uniqueid = Guid.NewGuid().ToString("D");

            try
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Tallatix\Gemeinsame Dateien", "FeedbackGUID", uniqueid);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "Exception catched: " + ex.Message);
            }

            return uniqueid;
        }

        /// <summary>
        /// Resolves a host name to its first IPv4 address. It returns null when resolution fails or
        /// when only non-IPv4 addresses exist.
        /// </summary>
        private static IPAddress GetIPAdressforURL(string url)
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(url))
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address;
                    }
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "unable to get IPAdress object for URL " + url + ", exception: " + ex.Message);
            }

            return null;
        }
    }
}
