/*
 * Hosts the installation service's ServiceFabricServer instances, each on a background task.
 * StartServices starts the client instance and, on a server installation, creates a second adapter
 * that starts the server instance with its own environment. StartService retries
 * StartupFabricServer a configured number of times, disposing the failed environment and sleeping
 * between attempts. Each attempt creates the server, writes the actual admin port to a file, runs
 * the applications, checks for faulted services and then subscribes through an IClientService
 * client. Dispose releases this adapter's environment and the nested server adapter.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using Haufe.ServiceModel.Core;
using Haufe.ServiceModel.Runtime;
using Valvavel.InstallationService.ClientServiceInterface;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    internal class FabricServerAdapter : IDisposable
    {
        private const string LogAttribute = "SERVICE";
        /// <summary>
        /// Only the most recent attempt's server is held here; StartService disposes and nulls it
        /// after each failed attempt.
        /// </summary>
        private ServiceFabricServer _environment;
        /// <summary>
        /// Set only on the client adapter when it is a server installation, so Dispose of the
        /// client adapter also tears down the server instance.
        /// </summary>
        private FabricServerAdapter _serverAdapter;
        private readonly string _identifier;
        private readonly int _clientPort;
        private readonly int _serverPort;
        /// <summary>
        /// The port actually bound by the admin service, which differs from the requested port when
        /// port 0 is used.
        /// </summary>
        private int _port;

        internal FabricServerAdapter()
        {
            // Both ports are captured once at construction, so every retry requests the same port
            // even if PathHelper's values change later.
            _clientPort = PathHelper.LastClientPortNumber;
            _serverPort = PathHelper.LastServerPortNumber;
            // The "N" format gives the GUID without hyphens. One identifier per adapter, so
            // every retry reuses the same name.
            _identifier = "G" + Guid.NewGuid().ToString("N") + "_InstallationService";
        }

        /// <summary>
        /// Both branches of Dispose(bool) require disposing, so finalization releases nothing
        /// itself.
        /// </summary>
        ~FabricServerAdapter()
        {
            Dispose(false);
        }

        internal void StartServices()
        {
            // The client instance always starts. The server instance starts as well on a server
            // installation, on its own task and its own adapter, with its own server and port.
            StartService(false);
            if (Common.ConfigurationManager.ServerInstallation)
            {
                _serverAdapter = new FabricServerAdapter();
                _serverAdapter.StartService(Common.ConfigurationManager.ServerInstallation);
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void StartService(bool server)
        {
            PathHelper.WriteToLog(LogAttribute + ": windows service started, version=" + Assembly.GetExecutingAssembly().GetName().Version);
            // The start runs on a separate task, so StartServices returns before either server is
            // up and failures only show in the log.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A missing or unparsable setting gives 5 attempts and no delay. For example,
                    // with 5 attempts that all fail, the loop runs 5 times, retryCount reaches 0
                    // and the final message is logged; a success breaks out with retryCount still
                    // above 0. A configured value of 0 skips the loop and logs that message at
                    // once.
                    var retryCount = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["StartupFabricServerRetries"], out var configuredRetryCount) ? configuredRetryCount : 5;
                    var retryDelayInMilliSeconds = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["StartupFabricServerDelayInMilliSeconds"], out var configuredDelay) ? configuredDelay : 0;
                    while (retryCount > 0)
                    {
                        var result = StartupFabricServer(server);
                        if (result)
                        {
                            break;
                        }
                        retryCount--;
                        PathHelper.WriteToLog(LogAttribute + ": ServiceFabric on Port" + PathHelper.LastClientPortNumber + " has faulted services. Trying to recreate the ServiceFabric... retries:" + retryCount + " delay:" + retryDelayInMilliSeconds);
                        // The environment is released before the next attempt so the new server
                        // can take the same identifier and port.
                        if (_environment != null)
                        {
                            _environment.Dispose();
                            _environment = null;
                        }
                        PathHelper.WriteToLog(LogAttribute + ": ServiceFabric on Port" + PathHelper.LastClientPortNumber + " disposed");
                        Thread.Sleep(retryDelayInMilliSeconds);
                    }
                    if (retryCount == 0)
                    {
                        PathHelper.WriteToLog(LogAttribute + ": Retries exceeds maximum: ServiceFabric on Port" + PathHelper.LastClientPortNumber + ". ServiceFabric not started!!!");
                    }
                }
                catch (Exception exception)
                {
                    // An exception from any attempt ends the retry loop; no further attempts are
                    // made.
                    ExceptionHelper.LogException(LogAttribute, exception);
                }
            });
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool StartupFabricServer(bool server)
        {
            // The application is described from the assembly that contains RunService.
            var location = typeof(RunService).Assembly.Location;
            var appDescription =
                new ApplicationDescription(location, string.Empty);
            try
            {
                PathHelper.WriteToLog(LogAttribute + ": create service fabric server with port " + (server ? _serverPort : _clientPort));
                // The server instance requests the server port and the client instance the client
                // port.
                _environment = new ServiceFabricServer(_identifier, FabricAdministration.FabricAdminServiceHostMode.StandaloneNodeExternalizedStore, appDescription, null, server ? _serverPort : _clientPort);
            }
            catch(PortNotAvailableException)
            {
                PathHelper.WriteToLog(LogAttribute + ": create service fabric server with UDP discovery");
                // Port 0 is passed when the requested port is taken; the real port is then read
                // back from the admin endpoint.
                _environment = new ServiceFabricServer(_identifier, FabricAdministration.FabricAdminServiceHostMode.StandaloneNodeExternalizedStore, appDescription, null, 0);
            }

            PathHelper.WriteToLog(LogAttribute + ": service fabric server created");
            // The first admin endpoint is taken as the service's port, and it is persisted
            // separately for the client and server instances.
            _port = _environment.AdminServiceEndpoints.ElementAt(0).Uri.Port;
            PathHelper.WritePortNumberToFile(_port, server);
           
            PathHelper.WriteToLog(LogAttribute + ": write port to text file " + _port);
            RunAllApplications();

            // A service counts as started unless its state is Faulted; a false result makes
            // StartService dispose this environment and retry.
            var serviceStarted = _environment.FabricController.Services.All(s => s.Endpoints.All(e => s.State != System.ServiceModel.CommunicationState.Faulted));

            if (!serviceStarted)
            {
                return false;
            }

            PathHelper.ResetPortNumbers();

            // Every endpoint of every service is logged with its state after the faulted check
            // passes.
            _environment.FabricController.Services.ToList().ForEach(s => s.Endpoints.ToList().ForEach(e =>
            {
                PathHelper.WriteToLog("SERVICE AdminServicePort: " + _port + " Serivce: " + e.EndpointAddress.AbsoluteUri + " State:" + s.State);
            }));
            // The client connects to the last client port, using the stored host name type or the
            // enum's default value when the stored text does not parse.
            using (var environment = ServiceFabricClient.NewFromLocalEnvironment(PathHelper.LastClientPortNumber, Enum.TryParse(PathHelper.LastHostNameType, out HostNameType hostNameType) ? hostNameType : default(HostNameType)))
            {
                try
                {
                    environment.Open();

                    var hostNameTypeValue = environment.Properties["HostNameType"].ToString();
                    // The host name type reported by the environment is written only when none is
                    // stored or the stored text differs.
                    if (string.IsNullOrEmpty(PathHelper.LastHostNameType) || !string.Equals(PathHelper.LastHostNameType, hostNameTypeValue))
                    {
                        PathHelper.WriteHostNameTypeToFile(hostNameTypeValue);
                    }

                    var clientService = environment.CreateClient<IClientService>();
                    // Subscribing through IClientService is the last step of a successful start.
                    clientService.DoAction(s =>
                    {
                        s.Subscribe();
                    });
                }
                catch (Exception ex)
                {
                    PathHelper.WriteToLog(LogAttribute + ": IClientService failed to create on port " + PathHelper.LastClientPortNumber + " "+ex.Message + " " + ex.StackTrace);
                    // A failure to open the client or subscribe counts as a failed attempt, so
                    // StartService disposes the environment and tries again.
                    return false;
                }
            }

            _environment.FabricController.Services.ToList().ForEach(s => s.Endpoints.ToList().ForEach(e =>
            {
                PathHelper.WriteToLog("SERVICE In Client Thread - AdminServicePort: " + _port + " Serivce: " + e.EndpointAddress.AbsoluteUri + " State:" + s.State);
            }));
            return true;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void RunAllApplications()
        {
            try
            {
                PathHelper.WriteToLog(LogAttribute + ": run all applications...");
                // Exceptions from starting the applications are logged and swallowed here; the
                // faulted-state check in StartupFabricServer then decides whether the attempt
                // failed.
                _environment.FabricController.RunAllApplications();
                PathHelper.WriteToLog(LogAttribute + ": applications started");
            }
            catch (Exception exception)
            {
                ExceptionHelper.LogException(LogAttribute, exception);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped after an explicit Dispose, since the managed members are
            // already released.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _environment != null)
            {
                _environment.Dispose();
            }
            if (disposing && _serverAdapter != null)
            {
                _serverAdapter.Dispose();
            }
        }
    }
}
