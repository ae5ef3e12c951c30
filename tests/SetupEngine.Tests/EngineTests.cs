using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;
using Xunit;

namespace SetupEngine.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Bundles written to machine.xml with this upgrade code are treated as related to the
        /// bundle under test.
        /// </summary>
        private const string UpgradeCode = "{5C1A5E2B-4F6E-4B39-9D0B-7A2B3C4D5E6F}";
        /// <summary>
        /// An installed bundle with this id counts as the bundle itself: Maintenance mode with no
        /// related bundles.
        /// </summary>
        private const string BundleId = "{0E5F2C61-5A43-4C8B-9E0F-1A2B3C4D5E60}";

        [Fact]
        public void Detect_ReadsManifestsAndRecordsPackageStates()
        {
            using (var host = new BundleHost())
            {
                host.Detect();

                Assert.Equal(3, host.Engine.Manifest.Packages.Count);
                Assert.Equal("Tallatix Standard", host.Engine.Manifest.Bundle.DisplayName);
                Assert.Equal(2, host.Engine.BurnManifest.Chain.ExePackages.Count);
                // MSI property values keep the unresolved "[LX_DATADIR]" text after detect.
                Assert.Equal("[LX_DATADIR]", host.Engine.BurnManifest.Chain.MsiPackages.Single().MsiProperties.First().Value);
                Assert.Equal(BundleTag.ServerClient, host.Engine.BundleTag);
                // With no machine.xml, every package is detected as Absent.
                Assert.All(host.Engine.PackageStates.Values, state => Assert.Equal(PackageState.Absent, state));
                Assert.Equal(3, host.Engine.PackageStates.Count);
                Assert.Equal(InstallationMode.Installation, host.Engine.InstallationMode);
            }
        }

        [Theory]
        [InlineData("{11111111-2222-3333-4444-555555555555}", "23.4.0.0", InstallationMode.Update, RelatedOperation.MajorUpgrade)]
        [InlineData("{11111111-2222-3333-4444-555555555555}", "25.0.0.0", InstallationMode.Blocked, RelatedOperation.Downgrade)]
        [InlineData(BundleId, "24.1.300.0", InstallationMode.Maintenance, null)]
        public void Detect_SetsModeFromInstalledBundles(string bundleId, string version, InstallationMode expectedMode, RelatedOperation? expectedOperation)
        {
            var folder = Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // machine.xml must exist before the host is created and detect runs, because detect
            // reads it.
            new XElement("Machine", new XElement("Bundle", new XAttribute("Id", bundleId), new XAttribute("UpgradeCode", UpgradeCode), new XAttribute("Version", version)))
                .Save(Path.Combine(folder, "machine.xml"));

            using (var host = new BundleHost(folder: folder))
            {
                host.Detect();

                Assert.Equal(expectedMode, host.Engine.InstallationMode);
                if (expectedOperation.HasValue)
                {
                    Assert.Equal(expectedOperation.Value, host.Engine.RelatedBundles[bundleId]);
                }
                else
                {
                    Assert.Empty(host.Engine.RelatedBundles);
                }
            }
        }

        [Fact]
        public void Detect_BlocksWhileTheDatabaseMigrationRuns()
        {
            var folder = Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            var dataDir = Path.Combine(folder, "data");
            var store = Directory.CreateDirectory(Path.Combine(dataDir, "Daten", "PropertyStore")).FullName;
            // The migration flag is read from Daten\PropertyStore\PropertyStore.xml under the data
            // folder that LX_DATADIR points to.
            new XElement("Properties", new XElement("Property", new XAttribute("Name", "DBMigration"), new XAttribute("Value", "True")))
                .Save(Path.Combine(store, "PropertyStore.xml"));

            // The quotes keep the path as one command-line value.
            using (var host = new BundleHost("LX_DATADIR=\"" + dataDir + "\"", folder))
            {
                host.Detect();

                Assert.Equal(InstallationMode.Blocked, host.Engine.InstallationMode);
                Assert.True(DbMigrationProperty.IsDbMigrationActive());
            }
        }

        [Fact]
        public void Install_SucceedsAndTheNextSessionFindsTheBundleInstalled()
        {
            using (var host = new BundleHost())
            {
                host.Detect();
                Assert.Equal("Success", host.Run(engine => engine.StartInstallation()));
                Assert.False(host.Engine.IsRunning);
                Assert.True(host.Engine.IsInstall);
                Assert.False(host.Engine.Restart);

                // The second session on the same folder sees the first install through
                // machine.xml. Disposing it deletes the folder first, which the outer Dispose
                // tolerates.
                using (var next = new BundleHost(folder: host.Folder))
                {
                    next.Detect();
                    Assert.Equal(InstallationMode.Maintenance, next.Engine.InstallationMode);
                    Assert.All(next.Engine.PackageStates.Values, state => Assert.Equal(PackageState.Present, state));
                }
            }
        }

        [Theory]
        [InlineData(LaunchAction.Uninstall)]
        [InlineData(LaunchAction.Repair)]
        public void MaintenanceActions_RunThroughPlanAndApply(LaunchAction action)
        {
            using (var host = new BundleHost())
            {
                host.Detect();
                Assert.Equal("Success", host.Run(engine => engine.StartInstallation()));
                // The maintenance action runs against freshly detected states rather than the ones
                // from before the install.
                host.Detect();

                Assert.Equal("Success", host.Run(engine =>
                {
                    if (action == LaunchAction.Uninstall) engine.StartUninstall();
                    else engine.StartRepair();
                }));
                // CurrentAction holds the last action that was started.
                Assert.Equal(action, host.Engine.CurrentAction);

                host.Detect();
                var expected = action == LaunchAction.Uninstall ? PackageState.Absent : PackageState.Present;
                Assert.Equal(expected, host.Engine.PackageStates["Tallatix_Main"]);
                // the permanent prerequisite stays
                Assert.Equal(PackageState.Present, host.Engine.PackageStates["NetFx48"]);
                // After uninstall the next session offers a fresh installation. After repair it
                // stays in maintenance.
                Assert.Equal(action == LaunchAction.Uninstall ? InstallationMode.Installation : InstallationMode.Maintenance, host.Engine.InstallationMode);
            }
        }

        [Fact]
        public void Update_InstallsThePackagesAndRemovesTheOlderBundle()
        {
            var folder = Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            new XElement("Machine", new XElement("Bundle", new XAttribute("Id", "{11111111-2222-3333-4444-555555555555}"), new XAttribute("UpgradeCode", UpgradeCode), new XAttribute("Version", "23.4.0.0")))
                .Save(Path.Combine(folder, "machine.xml"));

            using (var host = new BundleHost(folder: folder))
            {
                host.Detect();
                Assert.Equal(InstallationMode.Update, host.Engine.InstallationMode);

                Assert.Equal("Success", host.Run(engine => engine.StartUpdate()));

                host.Detect();
                Assert.All(host.Engine.PackageStates.Values, state => Assert.Equal(PackageState.Present, state));
                // A successful update removes the older bundle, so it is no longer listed as
                // related.
                Assert.Empty(host.Engine.RelatedBundles);
                Assert.Equal(InstallationMode.Maintenance, host.Engine.InstallationMode);
            }
        }

        [Fact]
        public void Download_LaysTheBundleOutToTheChosenFolder()
        {
            using (var host = new BundleHost())
            {
                host.Detect();
                var layout = Path.Combine(host.Folder, "layout");
                // LayoutDirectory must be set before StartDownload. The engine publishes it as
                // WixBundleLayoutDirectory.
                host.Engine.LayoutDirectory = layout;

                Assert.Equal("Success", host.Run(engine => engine.StartDownload()));

                Assert.True(host.Engine.IsDownloadOnly);
                Assert.True(File.Exists(Path.Combine(layout, "TallatixSetup.exe")));
                Assert.True(File.Exists(Path.Combine(layout, "TallatixData.msi")));
                Assert.Equal(layout, InstallationEngine.GetVariable("WixBundleLayoutDirectory"));
                host.Detect();
                // A download only lays out files, so nothing counts as installed afterwards.
                Assert.Equal(InstallationMode.Installation, host.Engine.InstallationMode);
            }
        }

        [Fact]
        public void Install_MissingPayloadEndsInErrorWithItsMessageAndRollsBack()
        {
            using (var host = new BundleHost())
            {
                // The payload is removed before detect, so the install fails at that package.
                File.Delete(Path.Combine(host.Folder, "TallatixData.msi"));
                host.Detect();

                Assert.Equal("Error", host.Run(engine => engine.StartInstallation()));

                // The error message names the missing payload file.
                Assert.Contains("TallatixData.msi", host.Engine.LastErrorMessage);
                Assert.False(host.Engine.IsRunning);
                host.Detect();
                // After the error, rollback leaves every package absent.
                Assert.All(host.Engine.PackageStates.Values, state => Assert.Equal(PackageState.Absent, state));
            }
        }

        [Fact]
        public void Install_CanceledDuringExecutionRollsBack()
        {
            using (var host = new BundleHost())
            {
                host.Detect();
                // Cancel is requested as the main package starts executing. The run must then end
                // with the Canceled event, not Error.
                host.Application.ExecutePackageBegin += (s, e) => { if (e.PackageId == "Tallatix_Main") host.Engine.Cancel(); };

                Assert.Equal("Canceled", host.Run(engine => engine.StartInstallation()));

                host.Detect();
                Assert.All(host.Engine.PackageStates.Values, state => Assert.Equal(PackageState.Absent, state));
                Assert.Equal(InstallationMode.Installation, host.Engine.InstallationMode);
            }
        }

        [Fact]
        public void Install_PackageAskingForRestartSetsRestart()
        {
            // With REBOOT_MODE=Force a package reports that a restart is required.
            using (var host = new BundleHost("REBOOT_MODE=Force"))
            {
                var changed = new System.Collections.Generic.List<string>();
                // Subscribing before Detect records every change. Restart must raise
                // PropertyChanged so bound views update.
                host.Engine.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                host.Detect();

                Assert.Equal("Success", host.Run(engine => engine.StartInstallation()));

                Assert.True(host.Engine.Restart);
                Assert.Contains("Restart", changed);
            }
        }
    }
}
