using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Tallatix;
using Xunit;

namespace SetupUI.Tests
{
    public class RememberPropertyTests
    {
        /// <summary>
        /// Bundles' uninstall entries live under this key. The 32-bit registry view is opened to
        /// match, which needs write access to HKLM.
        /// </summary>
        private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// The installing bundle saves its remembered properties with their hash at its uninstall
        /// entry; the next bundle of the same upgrade code restores them into its settings, unless
        /// a value was changed behind its hash.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Properties_AreSavedWithHashAndRestoredUnlessModified(bool tamper)
        {
            Guid upgradeCode = Guid.NewGuid();
            Guid firstBundle = Guid.NewGuid();
            // The "B" format gives the braced form used as the key name.
            string firstKey = Uninstall + firstBundle.ToString("B");
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (var key = hklm.CreateSubKey(firstKey))
                    {
                        // The second bundle finds this entry through its BundleUpgradeCode, a
                        // multi-string value.
                        key.SetValue("BundleUpgradeCode", new[] { upgradeCode.ToString("B") }, RegistryValueKind.MultiString);
                    }

                    using (var host = new SetupHost())
                    {
                        // The upgrade code is a fresh one here, since saving only uses this
                        // bundle's own id.
                        var strategy = new RememberPropertyPatternStrategy(new RememberPropertyPatternStrategy.BundleInfo(firstBundle, Guid.NewGuid()), host.Settings);
                        strategy.Register(host.Engine);
                        host.Settings.SetSettingValue("MODE", "2");
                        host.Settings.SetSettingValue("COMPANYNAME", "Muster GmbH");

                        // An exit code of 0 is success; only then are the remembered properties
                        // written to the entry.
                        strategy.InstallationSuccess(this, new ExecuteCompleteEventArgs(0));
                    }

                    using (var key = hklm.OpenSubKey(firstKey, true))
                    {
                        Assert.Equal("Muster GmbH", key.GetValue("COMPANYNAME"));
                        // Each value has a 32-character hash beside it, named hash_ plus the
                        // property name.
                        Assert.Equal(32, ((string)key.GetValue("hash_COMPANYNAME")).Length);
                        if (tamper)
                        {
                            // Changing the value but not its hash makes the two disagree on the
                            // next read.
                            key.SetValue("COMPANYNAME", "Andere GmbH");
                        }
                    }

                    // MODE is already set on the command line; the remembered value replaces it.
                    using (var host = new SetupHost("MODE=1"))
                    {
                        // A new bundle id with the first bundle's upgrade code; Register finds the
                        // first bundle through that code.
                        var bundleInfo = new RememberPropertyPatternStrategy.BundleInfo(Guid.NewGuid(), upgradeCode);
                        var strategy = new RememberPropertyPatternStrategy(bundleInfo, host.Settings);
                        strategy.Register(host.Engine);
                        Assert.Equal(firstBundle, bundleInfo.PreviousProviderKey);

                        // Values are restored during detect, not at Register.
                        host.Detect();

                        // IsInvalidate reports that a value did not match its hash.
                        Assert.Equal(tamper, strategy.IsInvalidate());
                        Assert.Equal(tamper ? null : "Muster GmbH", host.Settings.GetSettingValue("COMPANYNAME"));
                        // Values checked before the modified one stay restored.
                        Assert.Equal("2", host.Settings.GetSettingValue("MODE"));
                        // A value that fails its hash is not counted as found.
                        Assert.Equal(!tamper, strategy.PropertyFound("COMPANYNAME"));
                    }
                }
                finally
                {
                    // Runs even if an assertion fails, so no entry is left for the next test;
                    // false means a missing key is not an error.
                    hklm.DeleteSubKeyTree(firstKey, false);
                }
            }
        }

        /// <summary>
        /// With SkipRemember=1 the strategy is off: detect leaves the settings of this run as they
        /// are, although a previous bundle remembered other values.
        /// </summary>
        [Fact]
        public void Properties_AreNotRestoredWhenRememberIsSkipped()
        {
            Guid upgradeCode = Guid.NewGuid();
            Guid firstBundle = Guid.NewGuid();
            string firstKey = Uninstall + firstBundle.ToString("B");
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (var key = hklm.CreateSubKey(firstKey))
                    {
                        key.SetValue("BundleUpgradeCode", new[] { upgradeCode.ToString("B") }, RegistryValueKind.MultiString);
                    }

                    using (var host = new SetupHost())
                    {
                        var strategy = new RememberPropertyPatternStrategy(new RememberPropertyPatternStrategy.BundleInfo(firstBundle, Guid.NewGuid()), host.Settings);
                        strategy.Register(host.Engine);
                        host.Settings.SetSettingValue("MODE", "2");
                        host.Settings.SetSettingValue("COMPANYNAME", "Muster GmbH");

                        strategy.InstallationSuccess(this, new ExecuteCompleteEventArgs(0));
                    }

                    // SkipRemember=1 turns the strategy off for this run.
                    using (var host = new SetupHost("MODE=1 SkipRemember=1"))
                    {
                        var strategy = new RememberPropertyPatternStrategy(new RememberPropertyPatternStrategy.BundleInfo(Guid.NewGuid(), upgradeCode), host.Settings);
                        strategy.Register(host.Engine);

                        host.Detect();

                        // IsInvalidate is also true when remembering is skipped, although no hash
                        // was checked.
                        Assert.True(strategy.IsInvalidate());
                        // The command-line value stays; the remembered "2" is not applied.
                        Assert.Equal("1", host.Settings.GetSettingValue("MODE"));
                        Assert.Null(host.Settings.GetSettingValue("COMPANYNAME"));
                    }
                }
                finally
                {
                    hklm.DeleteSubKeyTree(firstKey, false);
                }
            }
        }
    }
}
