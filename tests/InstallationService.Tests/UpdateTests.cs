using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Valvavel.InstallationService.Client;
using Valvavel.InstallationService.Common;
using Valvavel.InstallationService.Service;
using Xunit;

namespace InstallationService.Tests
{
    [Collection("service")]
    public class UpdateTests
    {
        // Upgrade code of product AS2011 in ProductCodeMapping.xml.
        private const string As2011 = "{5C0B9E52-7E0B-4F53-9A4C-1A7E0D3C2B11}";
        // Upgrade code of product BS2011.
        private const string Bs2011 = "{2A7C4E61-9D3B-4B0F-8E25-7F1C3D5A6B33}";
        private readonly ServiceFixture _fixture;

        public UpdateTests(ServiceFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>A setup folder as a download leaves it: update.xml and the package file.</summary>
        private string SetupFolder(string setupCode, string version, string waitForExit = "")
        {
            // Created under TempFolder, so the fixture removes it.
            var folder = Path.Combine(_fixture.TempFolder, "setup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The content is no signed package, so an install that reaches the signature check
            // fails.
            File.WriteAllText(Path.Combine(folder, "sample.msi"), "not a signed package");
            File.WriteAllText(Path.Combine(folder, "update.xml"),
                $"<updates><update name=\"Sample {version}\" file=\"sample.msi\" setuptype=\"Msi\" setupcode=\"{setupCode}\" " +
                $"setupcodetype=\"MsiUpgradeCode\" version=\"{version}\" WaitForExit=\"{waitForExit}\" /></updates>");
            return folder;
        }

        private static string Installed(string upgradeCode, string version)
        {
            // The format is "{product} {upgrade} version name", with a new product code each time.
            return $"{Guid.NewGuid():B} {upgradeCode} {version} Sample";
        }

        [Fact]
        public void AddedUpdateIsCopiedAndAnsweredByTheQueries()
        {
            _fixture.SetInstalledProducts(Installed(As2011, "1.1.0.0"));
            using (var client = new InstallationServiceClient(_fixture.Port))
            {
                var potentialId = client.AddPotentialUpdate(new Guid(As2011), "Sample 1.2");
                Assert.Contains(client.GetPotentialUpdates(), p => p.UpdateId == potentialId && p.ProductId == "AS2011");
                Assert.True(client.UpdateGuaranteeModel("AS2011"));

                // The update is copied into the updates folder under its new id, and the potential
                // update for the same product is dropped.
                var updateId = client.AddUpdate(SetupFolder(As2011, "1.2.0.0"), false, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation);

                Assert.True(File.Exists(Path.Combine(PathHelper.UpdatesFolderDefault(), updateId.ToString(), "sample.msi")));
                Assert.Contains(client.GetAvailableUpdates(), u => u.UpdateId == updateId && u.ProductId == "AS2011" && u.Version == new Version(1, 2, 0, 0));
                Assert.DoesNotContain(client.GetPotentialUpdates(), p => p.ProductId == "AS2011");
                Assert.True(client.IsUpdateAvailable("AS2011"));
                Assert.Equal(new Version(1, 1, 0, 0), client.GetInstalledVersion("AS2011"));
                Assert.Equal(new Version(1, 1, 0, 0), client.GetInstalledVersion(new Guid(As2011)));
                Assert.Equal(UpdateState.ReadyToInstall, client.GetInstallationState(updateId).Status);
                Assert.Contains(client.GetInstallationStates(), s => s.Update.UpdateId == updateId);
                Assert.Contains(client.GetAvailableUpdatesWithState(), u => u.State == UpdateState.ReadyToInstall);
                Assert.True(client.HasUpdateGuarantee("AS2011"));
                // Without a known end of guarantee the answer is null.
                Assert.Null(client.GetEndOfUpdateGuarantee("AS2011"));
                Assert.False(client.IsInstallationRunning());
            }
        }

        [Fact]
        public void OlderVersionOfAnAddedUpdateIsRefused()
        {
            // A fresh upgrade code means no update from another test shares this product.
            var code = Guid.NewGuid().ToString("B").ToUpperInvariant();
            using (var client = new InstallationServiceClient(_fixture.Port))
            {
                client.AddUpdate(SetupFolder(code, "2.1.0.0"), false, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation);
                // A lower version is refused while a higher one is stored. The log line names the
                // code in Guid form.
                Assert.Throws<InstallServiceClientException>(() => client.AddUpdate(SetupFolder(code, "2.0.0.0"), false, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation));
                Assert.True(_fixture.WaitForLog($"Add update {new Guid(code)} skipped, existing update with higher version found"));
            }
        }

        /// <summary>
        /// Same version gives AlreadyInstalled. Installed 2.0 against update 1.2, or nothing
        /// installed, gives MajorSkipped. A running WaitForExit process gives ProcessRunning.
        /// Otherwise the install reaches the signature check and fails.
        /// </summary>
        [Theory]
        [InlineData("1.2.0.0", "", ActionResult.AlreadyInstalled)]
        [InlineData("2.0.0.0", "", ActionResult.MajorSkipped)]
        [InlineData(null, "", ActionResult.MajorSkipped)]
        [InlineData("1.1.0.0", "sleep", ActionResult.ProcessRunning)]
        [InlineData("1.1.0.0", "", ActionResult.Failed)]
        public void InstallUpdateReportsTheGateOrSignatureResult(string installedVersion, string waitForExit, ActionResult expected)
        {
            var code = Guid.NewGuid().ToString("B").ToUpperInvariant();
            _fixture.SetInstalledProducts(installedVersion == null ? new string[0] : new[] { Installed(code, installedVersion) });
            // The 30 s sleep outlasts the wait below. It is killed once the result is in.
            using (var sleep = waitForExit == "sleep" ? Process.Start("sleep", "30") : null)
            using (var done = new ManualResetEventSlim())
            using (var progress = new ManualResetEventSlim())
            using (var client = new InstallationServiceClient(_fixture.Port))
            {
                InstallationCompleteEventArgs result = null;
                client.InstallationProgress += (s, e) => progress.Set();
                EventHandler<InstallationCompleteEventArgs> onResult = (s, e) =>
                {
                    result = e;
                    done.Set();
                };
                // Both outcomes share one handler, so whichever fires records the result.
                client.InstallationComplete += onResult;
                client.InstallationFailed += onResult;
                client.SubscribeNotifications();
                var updateId = client.AddUpdate(SetupFolder(code, "1.2.0.0", waitForExit), false, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation);

                client.InstallUpdate(updateId);

                Assert.True(done.Wait(30000));
                sleep?.Kill();
                Assert.Equal(expected, result.Result);
                Assert.Equal(updateId, result.Update.UpdateId);
                if (expected == ActionResult.Failed)
                {
                    Assert.Contains("Signatur ungültig", result.Error.Message);
                    // Only an install that got past the gates reports progress before failing.
                    Assert.True(progress.Wait(5000));
                    Assert.Equal(UpdateState.InstallationFailed, client.GetInstallationState(updateId).Status);
                }
                client.UnsubscribeNotifications();
            }
        }

        [Fact]
        public void HistoryHoldsTheInstallationResults()
        {
            _fixture.SetInstalledProducts(Installed(Bs2011, "1.1.0.0"));
            using (var client = new InstallationServiceClient(_fixture.Port))
            {
                var updateId = client.AddUpdate(SetupFolder(Bs2011, "1.3.0.0"), false, UpdateRight.UpdateAllowed, UserInteraction.AutomaticInstallation);
                client.InstallUpdate(updateId);
                // History is written after the install ends, so poll for up to 30 s.
                Assert.True(SpinWait.SpinUntil(() => client.GetInstallationHistory("BS2011", HistoryAmount.All).Any(h => h.Update.UpdateId == updateId), 30000));

                var item = client.GetInstallationHistory("BS2011", HistoryAmount.CurrentMajor).Last(h => h.Update.UpdateId == updateId);
                Assert.Equal(ActionResult.Failed, item.InstallationResult);
                Assert.Contains(client.GetInstallationHistory("BS2011", new Version(1, 3)), h => h.Update.UpdateId == updateId);
                Assert.DoesNotContain(client.GetInstallationHistory("BS2011", new Version(1, 4)), h => h.Update.UpdateId == updateId);
            }
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(3, true)]
        [InlineData(4, false)]
        public void FailingUpdateIsRetriedThreeTimes(int failures, bool canInstall)
        {
            // A fresh id keeps failure counts from other tests from adding up. Three failures
            // still allow an install, a fourth blocks it.
            var update = new Update { UpdateId = Guid.NewGuid() };
            for (var i = 0; i < failures; i++)
                FailingUpdatesRepository.AddFailingUpdate(update);

            Assert.Equal(canInstall, FailingUpdatesRepository.CanInstallUpdate(update));
        }

        [Fact]
        public void ManagedAdminModeNeedsANetsetupShare()
        {
            var cwd = Environment.CurrentDirectory;
            var root = Path.Combine(Path.GetTempPath(), "is-admin-" + Guid.NewGuid().ToString("N"));
            // The settings live under netsetup/Installationservice/updates below the current
            // directory, with admin mode 1.
            var settings = Path.Combine(root, "netsetup", "Installationservice", "updates");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "settings.xml"), "<settings><adminmode mode=\"1\" /></settings>");
            Environment.CurrentDirectory = root;
            try
            {
                // A local netsetup folder is no client of a server share, whatever its settings say.
                Assert.False(AdminModeHelper.IsManagedAdminMode("netsetup"));
            }
            finally
            {
                // Restore the working directory before its parent folder is deleted.
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ProductIdComesFromTheMappingWhenFairuseHoldsNoLicence()
        {
            // When fairuse holds no licence, the id comes from the code mapping, and the log line
            // shows fairuse was asked first.
            Assert.Equal("AS2011", ProductCodeMapper.GetProductId(new Guid(As2011)));
            Assert.True(_fixture.WaitForLog("No productId found in fairuse"));
            Assert.Equal(Tuple.Create("", "", ""), MsiHelper.GetFairUseInformationForWixBundleCode(new Guid(As2011)));
            // A code that is in no mapping gives an empty id.
            Assert.Equal(string.Empty, ProductCodeMapper.GetProductId(Guid.NewGuid()));
        }
    }
}
