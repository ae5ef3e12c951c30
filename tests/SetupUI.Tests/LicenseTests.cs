using System;
using System.IO;
using System.Xml;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager.Utilities;
using Valvavel.Bootstrapper.UI.Tallatix.Pages;
using Valvavel.LxFairuse;
using Valvavel.ReleaseEngineering.LicenseManager;
using Xunit;

namespace SetupUI.Tests
{
    /// <summary>
    /// The licence checks run up to the key validation, whose stand-in refuses every key.
    /// </summary>
    public class LicenseTests
    {
        /// <summary>
        /// The serial only needs the five-group form; every check below expects it to be refused.
        /// </summary>
        private const string Serial = "ABCD-EFGH-IJKL-MNOP-QRST";

        [Fact]
        public void SerialNumber_IsRefusedByTheLicenceCheck()
        {
            using (var host = new SetupHost())
            {
                // IsValidSerialInSettings reads the serial from the settings, so it must be stored
                // before the third assertion.
                host.Settings.SetSerial(Serial);

                Assert.False(LicenseHandler.IsLicenseValid(Serial));
                Assert.False(LicenseHandler.WasLicenseValidAtEndOfYear(Serial));
                Assert.False(SerialNumberPageBL.IsValidSerialInSettings(host.Settings));
            }
        }

        [Fact]
        public void SerialAlreadyInUse_CountsAsUnusedWhenTheFairuseModuleRefusesToStart()
        {
            // Initialize wraps the failure to start the fairuse module in a
            // LicenseManagerException; the inner COMException shows where it came from.
            var ex = Assert.Throws<LicenseManagerException>(() => new LicenseManagerInstalledVersion().Initialize(Path.GetTempPath(), "4711"));
            Assert.IsType<System.Runtime.InteropServices.COMException>(ex.InnerException);
            // The update-guarantee query fails the same way while the module cannot start.
            Assert.Throws<LicenseManagerException>(() => new LicenseManagerInstalledVersion().IsSerialNumberInUpdateGuaranteeModel(new[] { "TLX000001" }));

            // The in-use check returns false here instead of throwing, so a module that won't
            // start never marks a serial as taken.
            Assert.False(LicenseHandler.IsLicenseAlreadyInUse(Serial, Path.GetTempPath(), "4711"));
        }

        [Fact]
        public void InstalledVersion_WithoutLicence_ReportsUnknownBitsAndNoGuarantee()
        {
            using (new SetupHost())
            {
                // Each bit is a nullable bool; null means unknown, since no licence could be read.
                LicenseBits bits = LicenseHandler.GetInstalledVersionLicenseBits(Path.GetTempPath(), "4711");

                Assert.Null(bits.Demo);
                Assert.Null(bits.NotDemo);
                Assert.Null(bits.Standard);
                Assert.False(LicenseHandler.IsUpdateGuaranteeDueToExpire(Path.GetTempPath(), "4711"));
                // Without a licence the guarantee end can't be read; the serial page then stays shown.
                Assert.Throws<LicenseManagerException>(() => SerialNumberPageBL.GetUpdateGuaranteeEnddate(Path.GetTempPath()));
                // No licence matches a product code, so there is no material number.
                Assert.Throws<InvalidOperationException>(() => MaterialNumberHelper.GetMaterialNumber(Serial));
            }
        }

        /// <summary>
        /// A set DEMO bit refuses. NOTDEMO passes when true and refuses when false. A null bit or
        /// an unknown name passes.
        /// </summary>
        [Theory]
        [InlineData("demo", true, false)]
        [InlineData("notdemo", true, true)]
        [InlineData("notdemo", false, false)]
        [InlineData("nottaxman", null, true)]
        [InlineData("unknown", true, true)]
        public void FairuseBitBlock_BlocksWhenItsBitIsSet(string bitName, bool? demo, bool okay)
        {
            var doc = new XmlDocument();
            doc.LoadXml($"<fairusebit name=\"{bitName.ToUpperInvariant()}\" type=\"block\" text=\"x\" />");
            // Only the first and eighth arguments carry the row's value; every other bit stays
            // unknown.
            var bits = new LicenseBits(demo, null, null, null, null, null, null, demo, null, null, null, null, null, null, null, null, null);

            Assert.Equal(okay, new FairuseBitBlockItem(doc.DocumentElement).IsCheckOkay(bits));
        }

        [Fact]
        public void FairuseFiles_AreWrittenOncePerSerialAndReadNewestFirst()
        {
            using (var host = new SetupHost())
            {
                string dataPath = Path.Combine(host.Folder, "data");
                var writer = new FairuseWriter();

                // The third write repeats AAAA-1111 with another version. The file keeps one entry
                // for it, and as the last write it is read first.
                writer.Write(dataPath, "2024", "AAAA-1111", "24.1", "Tallatix");
                writer.Write(dataPath, "2024", "BBBB-2222", "24.1", "Tallatix");
                writer.Write(dataPath, "2024", "AAAA-1111", "24.2", "Tallatix");

                // One file per year under stpconfig: lxseriennummern_<year>.xml.
                string file = Path.Combine(dataPath, "stpconfig", "lxseriennummern_2024.xml");
                Assert.True(File.Exists(file));
                Assert.Equal(new[] { "BBBB-2222", "AAAA-1111" }, new FairuseReader().Read(dataPath, "2024"));
                // An empty year throws ArgumentNullException, not ArgumentException.
                Assert.Throws<ArgumentNullException>(() => new FairuseReader().Read(dataPath, ""));

                // A serial read from the file is still refused by the licence check.
                host.Settings.AddSettingValue("LX_DATADIR", dataPath);
                SerialNumberPageBL.ExecuteNewFairuseRead(host.Settings);
                // No serial from the file passes the licence check, so none is taken over.
                Assert.Null(host.Settings.NewFairuseSerialNumber);
            }
        }

        [Fact]
        public void FairuseFile_WithBadFormat_IsSetAsideAndReported()
        {
            // A folder of its own, so exactly one set-aside file can exist.
            string dataPath = Path.Combine(Path.GetTempPath(), "fairuse-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataPath, "stpconfig"));
            // Unclosed elements make the file unreadable as XML.
            File.WriteAllText(Path.Combine(dataPath, "stpconfig", "lxseriennummern_2024.xml"), "<produkte><produkt>");

            Assert.Throws<XmlException>(() => new FairuseReader().Read(dataPath, "2024"));

            // The reader still throws, but it first moves the bad file aside under an
            // lxsnr_badformat_ name, so a later read no longer finds it.
            Assert.False(File.Exists(Path.Combine(dataPath, "stpconfig", "lxseriennummern_2024.xml")));
            Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "stpconfig"), "lxsnr_badformat_*.xml"));
        }
    }
}
