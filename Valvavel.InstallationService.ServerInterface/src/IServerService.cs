/*
 * WCF service contract, bound to a session, whose only client-callable operation tests the
 * connection to the server.
 */
using System.ServiceModel;

namespace Valvavel.InstallationService.ServerInterface
{
    /// <summary>
    /// Messages from server to client go through IServerServiceCallback.
    /// </summary>
    [ServiceContract(
        Namespace = "https://vendor.example/installationservice",
        SessionMode = SessionMode.Required,
        CallbackContract = typeof(IServerServiceCallback))]
    public interface IServerService
    {
		[OperationContract]
        bool TestConnectionServer();
    }
}
