using System;
using System.Diagnostics;

namespace Valvavel.InstallationService.Common.BundleInstaller
{
    /// <summary>
    /// Runs a bundle (Burn setup program) quietly and waits for its exit code.
    /// </summary>
    public class BundleRunner
    {
        private readonly string _bundlePath;

        public BundleRunner(string bundlePath)
        {
            _bundlePath = bundlePath;
        }

        /// <summary>
        /// Percentage finished: sent when the bundle starts and when it has ended.
        /// </summary>
        public event EventHandler<BundleProgressEventArgs> Progress;

        /// <summary>
        /// Runs the bundle with the given command line (plus /quiet /norestart) and returns its exit
        /// code (0 success, 3010 reboot needed).
        /// </summary>
        public int Run(string commandLine)
        {
            var startInfo = new ProcessStartInfo(_bundlePath, "/quiet /norestart " + commandLine) { UseShellExecute = false };
            using (var process = Process.Start(startInfo))
            {
                Progress?.Invoke(this, new BundleProgressEventArgs { Progress = 0, Result = BundleResult.Ok });
                process.WaitForExit();
                Progress?.Invoke(this, new BundleProgressEventArgs { Progress = 100, Result = BundleResult.Ok });
                return process.ExitCode;
            }
        }
    }
}
