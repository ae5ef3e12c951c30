// Stand-in for the maker's service-fabric library, which can't
// be had. A plain host: the server holds its admin endpoint (a TCP listener on localhost) and hosts
// no applications; the client connects to that endpoint and reports the host name type it was given.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace Haufe.ServiceModel.Core
{
    /// <summary>How host names are written into endpoint addresses.</summary>
    public enum HostNameType
    {
        Localhost = 0
    }

    /// <summary>Thrown when the admin port is taken.</summary>
    [Serializable]
    public class PortNotAvailableException : Exception
    {
        public PortNotAvailableException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The application (assembly) a fabric server runs.</summary>
    public class ApplicationDescription
    {
        public ApplicationDescription(string location, string name)
        {
        }
    }
}

namespace Haufe.ServiceModel.Runtime
{
    using Haufe.ServiceModel.Core;

    public static class FabricAdministration
    {
        public enum FabricAdminServiceHostMode
        {
            StandaloneNodeExternalizedStore = 0
        }
    }

    /// <summary>One endpoint of a hosted service.</summary>
    public class FabricServiceEndpoint
    {
        public Uri EndpointAddress { get; set; }
    }

    /// <summary>A hosted service.</summary>
    public class FabricService
    {
        public IList<FabricServiceEndpoint> Endpoints { get; } = new List<FabricServiceEndpoint>();
        public CommunicationState State { get; set; }
    }

    /// <summary>Runs the applications of a server; the stand-in hosts none.</summary>
    public class FabricController
    {
        public IList<FabricService> Services { get; } = new List<FabricService>();

        public void RunAllApplications()
        {
        }
    }

    /// <summary>A fabric node: holds its admin endpoint on localhost.</summary>
    public class ServiceFabricServer : IDisposable
    {
        private readonly TcpListener _adminListener;

        public ServiceFabricServer(string identifier, FabricAdministration.FabricAdminServiceHostMode mode, ApplicationDescription application, object configuration, int port)
        {
            _adminListener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                _adminListener.Start();
            }
            catch (SocketException ex)
            {
                throw new PortNotAvailableException("port " + port + " is not available", ex);
            }
            var boundPort = ((IPEndPoint)_adminListener.LocalEndpoint).Port;
            AdminServiceEndpoints = new List<EndpointAddress> { new EndpointAddress("net.tcp://localhost:" + boundPort + "/" + identifier + "/Admin") };
        }

        public IList<EndpointAddress> AdminServiceEndpoints { get; }

        public FabricController FabricController { get; } = new FabricController();

        public void Dispose()
        {
            _adminListener.Stop();
        }
    }

    /// <summary>Connects to the admin endpoint of a local fabric node.</summary>
    public class ServiceFabricClient : IDisposable
    {
        private readonly int _port;
        private TcpClient _connection;

        private ServiceFabricClient(int port, HostNameType hostNameType)
        {
            _port = port;
            Properties["HostNameType"] = hostNameType;
        }

        public static ServiceFabricClient NewFromLocalEnvironment(int port, HostNameType hostNameType)
        {
            return new ServiceFabricClient(port, hostNameType);
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public void Open()
        {
            _connection = new TcpClient();
            _connection.Connect(IPAddress.Loopback, _port);
        }

        public ServiceClient<T> CreateClient<T>()
        {
            return new ServiceClient<T>();
        }

        public void Dispose()
        {
            _connection?.Close();
        }
    }

    /// <summary>A client of a hosted service; the stand-in node hosts none.</summary>
    public class ServiceClient<T>
    {
        public void DoAction(Action<T> action)
        {
            throw new EndpointNotFoundException("no service " + typeof(T).Name + " is hosted by this fabric node");
        }
    }
}
