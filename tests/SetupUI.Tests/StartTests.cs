using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace SetupUI.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Burn's managed host reads BootstrapperCore.config for the wizard's assembly, whose
        /// BootstrapperApplication attribute names the class it creates.
        /// </summary>
        [Fact]
        public void BootstrapperCoreConfig_LeadsToTheWizardsStart()
        {
            // The config is read from the test output folder, where BootstrapperCore.config sits
            // beside the assemblies.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootstrapperCore.config") };
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            var host = (HostSection)configuration.GetSection("wix.bootstrapper/host");

            Assembly wizard = Assembly.Load(host.AssemblyName);
            // CustomAttributeData reads the attribute without creating it. Single fails if the
            // assembly has none or more than one.
            var attribute = CustomAttributeData.GetCustomAttributes(wizard).Single(a => a.AttributeType == typeof(BootstrapperApplicationAttribute));

            Assert.Equal("Valvavel.Bootstrapper.UI.Tallatix", host.AssemblyName);
            Assert.Equal("Valvavel.Bootstrapper.UI.Tallatix.TallatixBootstrapperApplication", ((Type)attribute.ConstructorArguments[0].Value).FullName);
        }
    }
}
