/*
 * Hosts the client service over net.tcp on localhost with Windows transport security, probing
 * upward from a configured or default port until one binds. StartServices runs the startup loop,
 * Close and Dispose shut the host and clear it, and on success the bound port is handed to
 * PathHelper.WritePortNumberToFile.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ServiceModel;
using Valvavel.InstallationService.ClientServiceInterface;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    internal class ServiceHostTcpBinding : IDisposable
    {
        private const string LogAttribute = "SERVICE";
        /// <summary>
        /// Current host. It is null before start and after Close, and is replaced on every bind
        /// attempt.
        /// </summary>
        private ServiceHost _reServiceHost;

        public void StartServices()
        {
            // The false server flag only reaches WritePortNumberToFile.
            StartService(false);
        }

        public void Close()
        {
            // The null check lets Close run more than once, so a Dispose after Close does nothing.
            if (_reServiceHost != null)
            {
                _reServiceHost.Close();
                _reServiceHost = null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void StartService(bool server)
        {
            try
            {
                bool startComplete = false;
                int port = PathHelper.LastREPortNumber;
                // A zero or negative stored port counts as unset, so the default is used.
                if(port<=0)
                {
                    port= 8098; //Default start port of RE application
                    PathHelper.WriteToLog(String.Format(CultureInfo.InvariantCulture, LogAttribute + ": port set to default port:{0}", port)); 
                }
                else
                {
                    PathHelper.WriteToLog(String.Format(CultureInfo.InvariantCulture, LogAttribute + ": port read from configuration port:{0}", port));
                }

                // The loop ends only after a successful Open or through the return on an
                // unexpected exception.
                while (!startComplete)
                {
                    try
                    {
                        // Releases the host from a failed earlier attempt before a new one is
                        // built.
                        if (_reServiceHost != null)
                        {
                            _reServiceHost.Close();
                        }
                        // Clients must authenticate with Windows credentials at the transport
                        // layer; message-level credentials are off.
                        var netTcpBinding = new NetTcpBinding
                                                {
                                                    Security =
                                                        {
                                                            Mode = SecurityMode.Transport,
                                                            Transport =
                                                                {
                                                                    ClientCredentialType =
                                                                        TcpClientCredentialType.Windows
                                                                },
                                                            Message =
                                                                {
                                                                    ClientCredentialType =
                                                                        MessageCredentialType.None
                                                                }
                                                        }
                                                };
                        _reServiceHost = new ServiceHost(typeof(ClientService));
                        string endpoint =
                            String.Format(
                                CultureInfo.InvariantCulture,
                                "net.tcp://localhost:{0}/LannetraTallatix/InstallationServiceClientService",
                                port);
                        _reServiceHost.AddServiceEndpoint(typeof(IClientService), netTcpBinding, endpoint);
                        _reServiceHost.Open();


                        // This is reached only after Open succeeds, so the port logged and saved
                        // below is the one actually bound.
                        startComplete = true;
                        PathHelper.WriteToLog(
                            String.Format(CultureInfo.InvariantCulture, LogAttribute + ": Service started at port {0} for RE connection", port));
                        // For example, with 8098 and 8099 busy, the saved port is 8100.
                        PathHelper.WritePortNumberToFile(port, server, true);
                    }
                    catch (AddressAlreadyInUseException)
                    {
                        if (_reServiceHost != null)
                        {
                            // Abort is used instead of Close because the host never opened.
                            _reServiceHost.Abort();
                        }
                        // The next pass tries the following port, e.g. 8098 becomes 8099.
                        port++;
                    }
                    catch (CommunicationObjectFaultedException)
                    {
                        if (_reServiceHost != null)
                        {
                            // The port is not changed here, so the next pass retries the same
                            // port.
                            _reServiceHost.Close();
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any other failure is logged and startup stops with no service running.
                        ExceptionHelper.LogException(LogAttribute, exp);
                        if (_reServiceHost != null)
                        {
                            _reServiceHost.Close();
                        }
                        return ;
                    }
                }
            }
            catch (Exception exp)
            {
                // Catches failures outside the loop, such as reading the stored port or logging.
                ExceptionHelper.LogException(LogAttribute, exp);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing just closes the host.
            Close();
        }

        #endregion
    }
}
