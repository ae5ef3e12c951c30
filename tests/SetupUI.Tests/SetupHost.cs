using System;
using System.IO;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Stubs.Burn;
using Xunit;

[assembly: BootstrapperApplication(typeof(SetupUI.Tests.TestBootstrapperApplication))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupUI.Tests
{
    /// <summary>
    /// The bootstrapper application Burn's stand-in creates through BootstrapperCore's factory.
    /// </summary>
    public class TestBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// The tests drive the engine themselves, so there is no UI loop to run.
        /// </summary>
        protected override void Run()
        {
        }
    }

    /// <summary>
    /// One setup session on the Burn stand-in: a bundle folder, the engine and its settings.
    /// </summary>
    internal sealed class SetupHost : IDisposable
    {
        public SetupHost(string commandLine = "")
        {
            // Each session gets its own folder, so sessions share no bundle or machine state.
            Folder = Path.Combine(Path.GetTempPath(), "setupui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            string bundleFile = Path.Combine(Folder, "TallatixSetup.exe");
            // The engine is given the path of an existing bundle file.
            File.WriteAllText(bundleFile, "bundle");
            // The machine state is kept in the session folder, beside the bundle.
            Burn = new BurnEngine(AppDomain.CurrentDomain.BaseDirectory, bundleFile, Path.Combine(Folder, "machine.xml"), null);
            Application = Burn.CreateApplication(LaunchAction.Install, commandLine);
            Engine = new InstallationEngine(Application);
            // Settings reads the engine, so it is created last.
            Settings = new Settings(Engine);
        }

        public string Folder { get; }
        public BurnEngine Burn { get; }
        public BootstrapperApplication Application { get; }
        public InstallationEngine Engine { get; }
        public Settings Settings { get; }

        public void Detect()
        {
            // Detect completes through an engine event, so this waits for it.
            using (var done = new ManualResetEventSlim())
            {
                EventHandler handler = (s, e) => done.Set();
                Engine.Detect += handler;
                Application.Engine.Detect();
                // The 20-second bound makes a detect that never finishes fail the test instead of
                // hanging it.
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "detect did not complete");
                Engine.Detect -= handler;
            }
        }

        public void Dispose()
        {
            // Only the engine is disposed; the session folder stays on disk.
            Burn.Dispose();
        }
    }
}
