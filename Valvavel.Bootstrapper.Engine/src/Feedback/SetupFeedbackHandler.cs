using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.Engine.Feedback
{
    /// <summary>
    /// Notices about licence updates. The update service's client (Update20) has no
    /// implementation in this code, so the notice goes to the setup log only.
    /// </summary>
    public static class SetupFeedbackHandler
    {
        /// <summary>
        /// Reports that a serial number from an update 2.0 licence was installed; the serial
        /// itself is not written to the log.
        /// </summary>
        public static void NotifyUpdate21(string update20SerialNumber, string materialNumber, string version)
        {
            InstallationEngine.Log(LogLevel.Standard, "Update 2.1 notice: material number " + materialNumber + ", version " + version + ", serial given: " + !string.IsNullOrEmpty(update20SerialNumber));
        }
    }
}
