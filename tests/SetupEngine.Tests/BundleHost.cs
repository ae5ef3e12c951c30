using System;
using System.IO;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Stubs.Burn;
using Xunit;

[assembly: BootstrapperApplication(typeof(SetupEngine.Tests.TestBootstrapperApplication))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupEngine.Tests
{
    /// <summary>
    /// The bootstrapper application Burn's stand-in creates through BootstrapperCore's factory;
    /// the tests drive it.
    /// </summary>
    public class TestBootstrapperApplication : BootstrapperApplication
    {
        /// <summary>
        /// Nothing runs here. Each test drives detect and apply itself through the host.
        /// </summary>
        protected override void Run()
        {
        }
    }

    /// <summary>
    /// One setup session: a bundle folder with the bundle file and its external payload, the
    /// Burn stand-in on it, and the InstallationEngine on the bootstrapper application.
    /// </summary>
    internal sealed class BundleHost : IDisposable
    {
        /// <summary>
        /// A limit on every wait makes a missing completion event fail the test instead of hanging
        /// it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        public BundleHost(string commandLine = "", string folder = null)
        {
            // Each host gets its own folder unless one is passed in. Passing a folder lets a
            // session see the machine.xml written earlier.
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "setupengine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            BundleFile = Path.Combine(Folder, "TallatixSetup.exe");
            // Only the names and existence of these files matter. Download expects both in the
            // layout, and removing the msi makes install fail.
            File.WriteAllText(BundleFile, "bundle");
            File.WriteAllText(Path.Combine(Folder, "TallatixData.msi"), "payload");
            // StateFile (machine.xml) is where installed bundles and package states persist from
            // one session to the next.
            Burn = new BurnEngine(AppDomain.CurrentDomain.BaseDirectory, BundleFile, StateFile, Path.Combine(Folder, "setup.log"));
            Application = Burn.CreateApplication(LaunchAction.Install, commandLine);
            Engine = new InstallationEngine(Application);
        }

        public string Folder { get; }
        public string BundleFile { get; }
        public string StateFile => Path.Combine(Folder, "machine.xml");
        public BurnEngine Burn { get; }
        public BootstrapperApplication Application { get; }
        public InstallationEngine Engine { get; }

        public void Detect()
        {
            using (var done = new ManualResetEventSlim())
            {
                // The handler is attached before Detect starts, because completion may be
                // signalled before Detect() returns.
                EventHandler handler = (s, e) => done.Set();
                Engine.Detect += handler;
                Application.Engine.Detect();
                Assert.True(done.Wait(Timeout), "detect did not complete");
                // Detaching keeps a later Detect on the same host from setting this disposed
                // event.
                Engine.Detect -= handler;
            }
        }

        /// <summary>
        /// Starts an action and returns which event ended it (Success, Error or Canceled).
        /// </summary>
        public string Run(Action<InstallationEngine> start)
        {
            // Outcome is read only after the wait, and whichever completion event fires sets it.
            string outcome = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<ExecuteCompleteEventArgs> success = (s, e) => { outcome = "Success"; done.Set(); };
                EventHandler<ExecuteCompleteEventArgs> error = (s, e) => { outcome = "Error"; done.Set(); };
                EventHandler<ExecuteCompleteEventArgs> canceled = (s, e) => { outcome = "Canceled"; done.Set(); };
                Engine.InstallationSuccess += success;
                Engine.InstallationError += error;
                Engine.InstallationCanceled += canceled;
                start(Engine);
                Assert.True(done.Wait(Timeout), "action did not complete");
                // Handlers are detached before the event is disposed, so a later run cannot reach
                // it.
                Engine.InstallationSuccess -= success;
                Engine.InstallationError -= error;
                Engine.InstallationCanceled -= canceled;
            }
            return outcome;
        }

        public void Dispose()
        {
            Burn.Dispose();
            // The folder is deleted even if the caller passed it in. The existence check covers a
            // nested host on the same folder having deleted it first.
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
