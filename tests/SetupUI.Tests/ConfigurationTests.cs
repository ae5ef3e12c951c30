using System.IO;
using System.Linq;
using System.Xml;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Xunit;

namespace SetupUI.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ShippedFiles_AreReadByTheirReaders()
        {
            // The singleton reads the configuration files shipped with the test output.
            var config = BootstrapperConfiguration.Instance;
            Assert.True(config.NeedsLicense);
            Assert.Equal("TLX000001", config.AllowedProductCodes.Single().ProductCode);
            Assert.Equal(0, config.AllowedProductCodes.Single().MinorVersion);
            // Paths keep $(LX_DATADIR) unexpanded, and the backslash comes from the file.
            Assert.Equal(@"$(LX_DATADIR)\fairuse", config.FairusePath);
            Assert.Equal(@"$(LX_DATADIR)\netsetup", config.NetSetupPath);
            Assert.Equal("TallatixDaten", config.NetworkShare);
            Assert.Equal("TallatixSetup", config.NetworkShareSetup);
            Assert.True(config.WriteClientConfig);
            Assert.True(config.ModeSelectionEnabled);
            Assert.True(config.InstallServerOnlyEnabled);
            Assert.Equal("InstallDir", config.InstallPathStdRegistryKey);
            Assert.Equal("TallatixClient", config.PushInfoNode.Attributes["name"].Value);
            Assert.Equal(ScoutType.Warn, config.ServerNameCheck.ScoutType);

            var scout = ScoutSettings.Instance;
            Assert.Equal(3, scout.OSVersionChecks.Count);
            // Checks keep the order of the file, so index 0 is the workstation check and index 2
            // the server check.
            Assert.IsType<WorkstationOSVersionMinRequiredCheck>(scout.OSVersionChecks[0]);
            Assert.IsType<ServerOSVersionMinRequiredCheck>(scout.OSVersionChecks[2]);
            Assert.Equal(new[] { typeof(RamHardwareCheck), typeof(ScreenResolutionHardwareCheck) }, scout.HardwareChecks.Select(c => c.GetType()));
            Assert.Equal(528040, scout.NetFrameworkChecks.Single().Release);
            var line = scout.LineBlocks.Single();
            Assert.Equal("Tallatix", line.Key.Name);
            // A line block refers to its product line by key into LineGuids.
            Assert.Equal(scout.LineGuids["TallatixClassic"], line.Value.Single().Guid);
            Assert.Equal(23, line.Value.Single().MaximumVersion);
            Assert.Equal(-1, line.Value.Single().MinimumVersionMinor);
        }

        [Theory]
        [InlineData("<clientconfig><serverinfo servername=\"SRV\" networkshare=\"TallatixDaten\" datadir=\"\\\\SRV\\TallatixDaten\" /></clientconfig>", true)]
        [InlineData("<clientconfig><serverinfo servername=\"SRV\" datadir=\"\\\\SRV\\TallatixDaten\" /></clientconfig>", false)]
        [InlineData("<clientconfig><serverinfo servername=\"\" networkshare=\"TallatixDaten\" datadir=\"x\" /></clientconfig>", false)]
        [InlineData(null, false)]
        public void ClientConfiguration_NeedsServerShareAndDataDir(string xml, bool initialized)
        {
            string folder = Path.Combine(Path.GetTempPath(), "clientconfig-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (xml != null)
            {
                File.WriteAllText(Path.Combine(folder, "clientconfig.xml"), xml);
            }

            // The constructor does not throw for a missing or incomplete file. It reports through
            // InitializedSuccessfully.
            var clientConfiguration = new ClientConfiguration(folder);

            Assert.Equal(initialized, clientConfiguration.InitializedSuccessfully);
            if (initialized)
            {
                Assert.Equal("SRV", clientConfiguration.ServerName);
                Assert.Equal(@"\\SRV\TallatixDaten", clientConfiguration.DataDir);
            }
        }

        [Fact]
        public void LicenseCheckAndNetworkConfiguration_KeepDefaultsWithoutTheirElements()
        {
            var doc = new XmlDocument();
            // Only licensecheck is present: it has no product codes, and there is no network
            // element.
            doc.LoadXml("<bundleconfiguration><licensecheck required=\"false\" type=\"none\" /></bundleconfiguration>");

            var licenseCheck = new LicenseCheck(doc);
            var network = new NetworkConfiguration(doc);

            Assert.False(licenseCheck.Required);
            Assert.Empty(licenseCheck.AllowedProductCodes);
            // Missing values become empty strings, not null.
            Assert.Equal(string.Empty, licenseCheck.FairusePath);
            Assert.Equal(string.Empty, network.NetSetupPath);
            Assert.False(network.WriteClientConfig);
        }
    }
}
