using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.Engine.Feedback;
using Xunit;

namespace SetupEngine.Tests
{
    public class SetupJobTests
    {
        [Fact]
        public void Settings_ReadsAndWritesBurnVariablesSettingValuesAndSerial()
        {
            // LX_DATADIR is quoted because the path contains a space. DataPath returns it without
            // the quotes.
            using (var host = new BundleHost("SERIAL=ABC-123 INSTALLDIR=/opt/tallatix LX_DATADIR=\"/srv/tallatix data\""))
            {
                var settings = new Settings(host.Engine);

                Assert.Equal("ABC-123", settings.GetSerial());
                // Year is not on the command line. It comes from the bundle's own setting values,
                // and unknown names give null.
                Assert.Equal("2024", settings.GetSettingValue("Year"));
                Assert.Null(settings.GetSettingValue("NotThere"));
                Assert.Equal("/srv/tallatix data", settings.DataPath);
                Assert.Equal("24.1", settings.WixBundleShortVersion);
                // The file name is joined with a backslash whatever separator INSTALLDIR uses:
                // "/opt/tallatix" + "\Tallatix.exe".
                Assert.Equal("/opt/tallatix\\Tallatix.exe", settings.StartApplicationFile);

                settings.SetSerial("NEW-456");
                // SetSettingValue is keyed by the enum field's Description text, e.g. ProgramDir
                // is stored as INSTALLDIR.
                settings.SetSettingValue(HelperDescription(SettingsVariable.ProgramDir), "/opt/other");
                settings.SetSettingValue(HelperDescription(SettingsVariable.SINGLEPLACE), 1);
                // Changes stay in settings.Variables until SetVariables pushes them to the engine.
                // The int 1 reads back as "1".
                InstallationEngine.SetVariables(settings.Variables);

                Assert.Equal("NEW-456", InstallationEngine.GetVariable("SERIAL"));
                Assert.Equal("/opt/other", InstallationEngine.GetVariable("INSTALLDIR"));
                Assert.Equal("1", InstallationEngine.GetVariable("SINGLEPLACE"));
                // Unknown $(...) placeholders are left as they are.
                Assert.Equal("2024/NEW-456/$(Unknown)", settings.ReplaceVariables("$(Year)/$(SERIAL)/$(Unknown)"));

                // Reset restores the value from the command line. A setting without one, like
                // SINGLEPLACE, goes back to null.
                settings.ResetSettingValue(SettingsVariable.ProgramDir);
                Assert.Equal("/opt/tallatix", settings.GetSettingValue("INSTALLDIR"));
                settings.ResetSettingValue(SettingsVariable.SINGLEPLACE);
                Assert.Null(settings.GetSettingValue("SINGLEPLACE"));
            }
        }

        [Theory]
        [InlineData("", false, false)]
        [InlineData("SETUP=2 skipautoserial=1", true, true)]
        [InlineData("SETUP=1 skipautoserial=0", false, false)]
        public void Settings_ClientAndSkipAutoSerialFollowTheCommandLine(string commandLine, bool client, bool skipAutoSerial)
        {
            using (var host = new BundleHost(commandLine))
            {
                var settings = new Settings(host.Engine);

                Assert.Equal(client, settings.IsClient());
                Assert.Equal(skipAutoSerial, settings.IsSkipAutoSerial());
            }
        }

        [Fact]
        public void Disk_SplitsPackageSizesOntoInstallDataAndSystemDrive()
        {
            using (var host = new BundleHost())
            {
                // Sizes come from the manifest alone, so no Detect is needed. System totals
                // 830,000,000.
                host.Engine.Disk.GetRequiredDrivesSizes(out long data, out long system, out long install);

                // NetFx48 (no INSTALLDIR): installed + package size on the system drive;
                // Tallatix_Main (INSTALLDIR=[INSTALLDIR]) and Tallatix_Data ([LX_DATADIR]): installed
                // size on their drive, the download on the system drive.
                Assert.Equal(800000000, install);
                Assert.Equal(90000000, data);
                Assert.Equal(600000000 + 200000000 + 30000000, system);
            }
        }

        [Fact]
        public void Disk_DownloadSpaceOfTheMissingPackagesIsComparedWithTheDrive()
        {
            var folder = Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // NetFx48 is marked present, so its download is not counted.
            new XElement("Machine", new XElement("Package", new XAttribute("Id", "NetFx48"), new XAttribute("State", "Present"))).Save(Path.Combine(folder, "machine.xml"));
            using (var host = new BundleHost(folder: folder))
            {
                host.Detect();

                var result = host.Engine.Disk.IsEnoughSpaceForDownload(folder);

                // present packages are left out: (200 MB + 30 MB) * 1.4
                Assert.True(result.IsValid);
                // 230,000,000 * 1.4 = 322,000,000.
                Assert.Equal(322000000, result.RequiredDownloadSpace);
                var drive = DriveInfo.GetDrives().First(d => d.RootDirectory.Name == Path.GetPathRoot(folder));
                // EnoughDownloadSpace compares the required space with the free space of the drive
                // holding the given folder.
                Assert.Equal(result.RequiredDownloadSpace <= drive.TotalFreeSpace, result.EnoughDownloadSpace);
                Assert.Equal(drive.DriveType, result.DriveTypeForDownload);
            }
        }

        [Fact]
        public void SetupFeedback_DocumentHoldsSystemBundlePackagesAndResult()
        {
            using (var host = new BundleHost())
            {
                host.Detect();
                // Mode and remembered property names must be set before the run. They come back as
                // InstallMode and PropertyName.
                host.Engine.SetInstallModeForFeedback("Install");
                host.Engine.FeedbackRememberPropertyPatternPropertiesChanged("MODE");
                Assert.Equal("Success", host.Run(engine => engine.StartInstallation()));

                // SendFeedback writes the document to FeedbackFile, which the test reads back.
                host.Engine.SendFeedback();

                var doc = XDocument.Load(host.Engine.FeedbackFile);
                Assert.Equal("FeedbackInfo", doc.Root.Name.LocalName);
                Assert.False(string.IsNullOrEmpty((string)doc.Descendants("OSBit").Single()));
                Assert.Equal("Tallatix Standard", (string)doc.Descendants("ProductName").Single());
                var bundle = doc.Descendants("BundleInfo").Single();
                Assert.Equal("Success", (string)bundle.Element("InstallResult"));
                Assert.Equal("Install", (string)bundle.Element("InstallMode"));
                Assert.Equal("ServerClient", (string)bundle.Element("BundleTag"));
                Assert.Equal("Tallatix Setup", (string)doc.Descendants("InstallerName").Single());
                var main = doc.Descendants("Package").Single(p => (string)p.Attribute("Name") == "Tallatix_Main");
                // State is what detect found before installing, Requested the target state, and
                // Result "0" the package's exit code.
                Assert.Equal("Absent", (string)main.Attribute("State"));
                Assert.Equal("Present", (string)main.Attribute("Requested"));
                Assert.Equal("Install", (string)main.Attribute("Action"));
                Assert.Equal("0", (string)main.Attribute("Result"));
                Assert.Equal("MODE", (string)doc.Descendants("PropertyName").Single());
            }
        }

        [Fact]
        public void XmlParser_LoadsStringResourcesWithVariablesFilledIn()
        {
            using (var host = new BundleHost())
            {
                var strings = new XmlParser(new Settings(host.Engine)).LoadStringResourceDictionary();

                Assert.Equal("Willkommen bei Tallatix Standard", strings["WelcomeHeader"]);
                // The mode text spans two lines joined by Environment.NewLine, with $(...)
                // variables filled from Settings.
                Assert.Equal("Installationsart: Einzelplatz" + Environment.NewLine + "Jahr 2024", strings["ModeText"]);
            }
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("<Settings><Other/></Settings>", false)]
        [InlineData("<Settings><UsageTracking><GrantedByUser>1</GrantedByUser></UsageTracking></Settings>", false)]
        public void XmlParser_WritesAndReadsTheFeedbackConsentInSettingsXml(string existing, bool consent)
        {
            var folder = Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            // Folder variables like CommonAppDataFolder end in a separator. settings.xml lies in a
            // subfolder below it.
            var commonAppData = Path.Combine(folder, "common") + Path.DirectorySeparatorChar;
            var file = Path.Combine(commonAppData, "Tallatix", "settings.xml");
            if (existing != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, existing);
            }
            using (var host = new BundleHost("CommonAppDataFolder=" + commonAppData, folder))
            {
                var settings = new Settings(host.Engine);
                // Consent is read when Settings is built: true only when an existing settings.xml
                // has GrantedByUser 1.
                Assert.Equal(existing != null && existing.Contains(">1<"), settings.SendFeedback);
                settings.SendFeedback = consent;
                // Writing creates settings.xml when it is missing and overwrites any earlier
                // consent.
                new XmlParser(settings).WriteSettingsXml();

                Assert.Equal(consent ? "1" : "0", (string)XDocument.Load(file).Descendants("GrantedByUser").Single());
                // The in-memory value is flipped, so the read can only return the consent through
                // the file.
                settings.SendFeedback = !consent;
                Assert.Equal(consent, new XmlParser(settings).ReadSettingsXml().SendFeedback);
            }
        }

        /// <summary>
        /// Returns the DescriptionAttribute text, the name a setting is stored under. A field
        /// without the attribute throws.
        /// </summary>
        private static string HelperDescription(SettingsVariable variable)
        {
            var field = typeof(SettingsVariable).GetField(variable.ToString());
            return ((System.ComponentModel.DescriptionAttribute)field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)[0]).Description;
        }
    }
}
