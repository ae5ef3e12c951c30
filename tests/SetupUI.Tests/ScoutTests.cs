using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Xunit;

namespace SetupUI.Tests
{
    public class ScoutTests
    {
        /// <summary>
        /// A fixed uninstall key for the older product line. Its values are named by bundle id, and
        /// each bundle's own entry holds the version.
        /// </summary>
        private const string ClassicLineKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{7A4D2C90-1B3E-4F5A-9C8D-0E1F2A3B4C55}";

        /// <summary>
        /// This machine runs no Windows and has no .NET Framework release in its registry, so both
        /// required checks block; the block comes first, as the scout page shows the first problem.
        /// </summary>
        [Fact]
        public void CheckScout_ReportsThisMachinesBlocksFirst()
        {
            using (var host = new SetupHost("LX_DATADIR=" + System.IO.Path.GetTempPath()))
            {
                // InstallationMode and BundleTag are read from the engine after detect.
                host.Detect();
                var model = new InstallationModel(host.Engine, host.Settings);

                CheckState state = SystemCheck.CheckScout(out List<ScoutProblem> problems, model.StringResource, host.Engine.InstallationMode,
                    false, host.Engine.BundleTag, host.Settings, model, host.Settings.GetSerial());

                Assert.Equal(CheckState.Error, state);
                // The scout page shows problems[0], so a block must be sorted before warnings.
                Assert.Equal(ScoutType.Block, problems[0].ScoutType);
                Assert.Contains(problems, p => p.ScoutType == ScoutType.Block && p.ErrorMessage == "This Windows version is not supported.");
                Assert.Contains(problems, p => p.ScoutType == ScoutType.Block && p.ErrorMessage == ".NET Framework 4.8 is needed.");
                Assert.Contains(problems, p => p.ScoutType == ScoutType.Warn && p.ErrorMessage == "A newer Windows version is recommended.");
                Assert.DoesNotContain(problems, p => p.ErrorMessage.StartsWith("The computer name", StringComparison.Ordinal));
                // The check sets this static flag as a side effect; no product of the same major
                // version is found here.
                Assert.False(SystemCheck.IsSameProductMajorInstalled);
            }
        }

        [Theory]
        [InlineData(InstallationMode.Blocked)]
        [InlineData(InstallationMode.BlockedAddOn)]
        public void CheckScout_ReportsTheBlockOfABlockedSetupFirst(InstallationMode mode)
        {
            using (var host = new SetupHost())
            {
                var model = new InstallationModel(host.Engine, host.Settings);

                // The mode is passed in directly, so no detect is needed; the serial is empty.
                CheckState state = SystemCheck.CheckScout(out List<ScoutProblem> problems, model.StringResource, mode,
                    false, BundleTag.Standard, host.Settings, model, string.Empty);

                Assert.Equal(CheckState.Error, state);
                Assert.Equal(ScoutType.Block, problems[0].ScoutType);
                // The message is looked up by its resource key, so the test does not depend on the
                // wording.
                Assert.Equal(model.StringResource["ScoutInstallationBlocked"], problems[0].ErrorMessage);
            }
        }

        [Theory]
        [InlineData("23.9.0.0", true)]
        [InlineData("24.0.0.0", false)]
        public void CheckScout_BlocksAnOlderProductLineUpToItsMaximum(string classicVersion, bool blocked)
        {
            Guid classicBundle = Guid.NewGuid();
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var line = hklm.CreateSubKey(ClassicLineKey))
                {
                    // The value name is the braced bundle id; the data is only a display name.
                    line.SetValue(classicBundle.ToString("B"), "Tallatix Classic");
                }
                using (var bundle = hklm.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + classicBundle.ToString("B")))
                {
                    bundle.SetValue("BundleVersion", classicVersion);
                }
                try
                {
                    using (var host = new SetupHost())
                    {
                        var model = new InstallationModel(host.Engine, host.Settings);
                        SystemCheck.CheckScout(out List<ScoutProblem> problems, model.StringResource, InstallationMode.Installation,
                            false, BundleTag.Standard, host.Settings, model, string.Empty);

                        // Only this message is looked at; the other blocks on this machine are
                        // ignored.
                        Assert.Equal(blocked, problems.Any(p => p.ErrorMessage == "Another version of this product line is installed."));
                    }
                }
                finally
                {
                    hklm.DeleteSubKeyTree(ClassicLineKey, false);
                    hklm.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + classicBundle.ToString("B"), false);
                }
            }
        }

        /// <summary>
        /// Invalid characters come back in the order they appear in the path.
        /// </summary>
        [Theory]
        [InlineData(@"C:\Programme\Tallatix", true, new string[0])]
        [InlineData(@"C:\Programme\Tällatix#1", false, new[] { "ä", "#" })]
        [InlineData(@"D:\Daten (alt)\Tallatix_2.0", true, new string[0])]
        public void PathValidation_AcceptsOnlyTheValidCharacters(string path, bool valid, string[] invalid)
        {
            // The set lists lower-case letters only, yet upper-case paths pass, so the match
            // ignores case. Its punctuation is backslash-escaped.
            const string ValidProgramPathCharacters = @"abcdefghijklmnopqrstuvwxyz0123456789 \(\)\+\.\-_\\:";

            Assert.Equal(valid, PathValidation.AreCharactersValid(path, ValidProgramPathCharacters));
            Assert.Equal(invalid, PathValidation.GetInvalidCharactersUsedInPath(path, ValidProgramPathCharacters));
        }

        [Fact]
        public void PathValidation_ChecksLengthRootAndWriteAccess()
        {
            string root = null;
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "not", "yet", "there");

            // The limit is inclusive: 129 characters pass and 130 fail.
            Assert.True(PathValidation.IsPathNotTooLong(new string('a', 129), 129));
            Assert.False(PathValidation.IsPathNotTooLong(new string('a', 130), 129));
            // "/" is its own root and is written back to root.
            Assert.True(PathValidation.IsDirectOnRoot("/", ref root));
            Assert.Equal("/", root);
            Assert.False(PathValidation.IsDirectOnRoot(folder, ref root));
            // This is true for a folder that does not exist yet.
            Assert.True(PathValidation.HasWriteAccess(folder));
            Assert.True(PathValidation.IsLocalPath(folder));
            // A UNC share path does not count as local.
            Assert.False(PathValidation.IsLocalPath(@"\\server\share\Tallatix"));
        }
    }
}
