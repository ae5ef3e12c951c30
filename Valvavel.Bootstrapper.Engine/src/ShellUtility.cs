using System.Diagnostics;

namespace Valvavel.Bootstrapper.Engine
{
    public static class ShellUtility
    {
        /// <summary>
        /// Starts a program after the setup, in the given working folder, without waiting for it.
        /// </summary>
        public static void ExecuteProcessUnElevated(string fileName, string arguments, string workingDirectory)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = false,
                WorkingDirectory = workingDirectory
            };
            Process.Start(startInfo)?.Dispose();
        }
    }
}
