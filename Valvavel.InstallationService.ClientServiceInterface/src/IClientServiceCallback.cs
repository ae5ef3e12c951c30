using System;
using System.ServiceModel;

namespace Valvavel.InstallationService.ClientServiceInterface
{
  /// <summary>
  /// Callback interface for the client so that the server can send progress updates
  /// </summary>
  public interface IClientServiceCallback
  {
    /// <summary>
    /// Sends the installation progress to the client
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void SendInstallationProgress(InstallationProgress progress);

    /// <summary>
    /// Sends the installation result to the client
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void SendInstallationResult(InstallationResult result);

    /// <summary>
    /// Test message
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void OnTestMessage(string message, DateTime timestamp);

  }
}
