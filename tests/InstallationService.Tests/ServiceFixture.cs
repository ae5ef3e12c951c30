using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Valvavel.InstallationService.Common;
using Valvavel.InstallationService.Service;
using Xunit;

namespace InstallationService.Tests
{
    /// <summary>The service as mono-service runs it: OnStart / OnStop of RunService.</summary>
    public class TestRunService : RunService
    {
        /// <summary>
        /// These expose the protected OnStart and OnStop.
        /// </summary>
        public void Start() => OnStart(new string[0]);
        public void Stop() => OnStop();
    }

    /// <summary>
    /// Runs the service in this process on a free localhost port. The machine's settings file,
    /// history and updates folder are saved before and put back afterwards.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly string _backup = Path.Combine(Path.GetTempPath(), "is-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _saved;

        public ServiceFixture()
        {
            // This target takes Debug and up from every logger, the netsetup logger included, and
            // WaitForLog scans it. The netsetup target receives only the logger of that name.
            Log = new MemoryTarget("memory") { Layout = "${logger} ${message}" };
            var config = new LoggingConfiguration();
            var netsetup = new MemoryTarget("netsetup") { Layout = "${message}" };
            config.AddTarget(netsetup);
            config.AddTarget(Log);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, Log);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, netsetup, "netsetup");
            LogManager.Configuration = config;

            ProductsFile = Path.Combine(_backup, "products");
            Directory.CreateDirectory(_backup);
            File.WriteAllText(ProductsFile, string.Empty);
            // The variable names the file that SetInstalledProducts writes. It starts empty, so no
            // product counts as installed.
            Environment.SetEnvironmentVariable("MSI_STANDIN_PRODUCTS", ProductsFile);

            // These are moved away before the service starts, so it begins without settings,
            // history or updates. A path that does not exist is skipped.
            _saved = new[] { PathHelper.ClientSettingsFile, HistoryFile, PathHelper.UpdatesFolderDefault() };
            for (var i = 0; i < _saved.Length; i++)
                Move(_saved[i], Path.Combine(_backup, i.ToString()));

            Port = FreePort();
            PathHelper.LastREPortNumber = Port;
            Service = new TestRunService();
            Service.Start();
        }

        public MemoryTarget Log { get; }

        /// <summary>A folder of this test run, deleted afterwards.</summary>
        public string TempFolder => _backup;
        public string ProductsFile { get; }
        public int Port { get; }
        public TestRunService Service { get; }

        public static string HistoryFile => Path.Combine(PathHelper.LocalLogFolder, Environment.MachineName + "_historyitems.xml");

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so the
            // service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits until the log holds a line containing the text.</summary>
        public bool WaitForLog(string text, int milliseconds = 5000)
        {
            // The list is copied before the search, since the service's threads keep adding lines.
            // Returns false if the text does not appear in time.
            return SpinWait.SpinUntil(() => Log.Logs.ToList().Any(l => l.Contains(text)), milliseconds);
        }

        /// <summary>Installed products the msi.dll stand-in reports: "{product} {upgrade} version name".</summary>
        public void SetInstalledProducts(params string[] lines)
        {
            File.WriteAllLines(ProductsFile, lines);
        }

        public void Dispose()
        {
            // The service is stopped first so it no longer writes. Whatever the tests created is
            // then deleted and the saved state moved back. A path that was absent before stays
            // absent.
            Service.Stop();
            for (var i = 0; i < _saved.Length; i++)
            {
                Delete(_saved[i]);
                Move(Path.Combine(_backup, i.ToString()), _saved[i]);
            }
            // This also removes the products file and every setup folder made under TempFolder.
            Directory.Delete(_backup, true);
        }

        private static void Move(string from, string to)
        {
            if (File.Exists(from))
                File.Move(from, to);
            else if (Directory.Exists(from))
                Directory.Move(from, to);
        }

        private static void Delete(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            else if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
