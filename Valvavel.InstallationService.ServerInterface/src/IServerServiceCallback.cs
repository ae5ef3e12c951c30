/*
 * Callback contract the server calls to push installation progress reports and the final result to
 * the connected client.
 */
using System.ServiceModel;

namespace Valvavel.InstallationService.ServerInterface
{
    public interface IServerServiceCallback
    {
        [OperationContract]
        void SendInstallationProgress(InstallationProgress progress);

        [OperationContract]
        void SendInstallationResult(InstallationResult result);
    }
}
