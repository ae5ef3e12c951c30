using System.ServiceProcess;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// The Windows service: serves the client service over net.tcp while it runs.
    /// </summary>
    public class RunService : ServiceBase
    {
        private ServiceHostTcpBinding _serviceHost;

        public RunService()
        {
            ServiceName = Constants.ServiceName;
        }

        /// <summary>
        /// Entry point when started by the Service Control Manager; Run blocks until the service
        /// stops.
        /// </summary>
        public static void Main()
        {
            Run(new RunService());
        }

        protected override void OnStart(string[] args)
        {
            _serviceHost = new ServiceHostTcpBinding();
            _serviceHost.StartServices();
        }

        protected override void OnStop()
        {
            // The null check covers a stop without a completed OnStart; clearing the field makes a
            // second stop do nothing.
            _serviceHost?.Dispose();
            _serviceHost = null;
        }
    }
}
