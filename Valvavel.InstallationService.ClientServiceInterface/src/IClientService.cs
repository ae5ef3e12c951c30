using Valvavel.InstallationService.Common;
using System;
using System.ServiceModel;
using System.Collections.Generic;

namespace Valvavel.InstallationService.ClientServiceInterface
{
  /// <summary>
  /// Interface, das ein Client implementieren muss, damit der InstallationService
  /// Nachrichten zurückschicken kann, sowie diese Funktionalität aktivieren
  /// </summary>
  [ServiceContract(Namespace = @"https://installer-vendor.example/installationservice", SessionMode = SessionMode.Required, CallbackContract = typeof(IClientServiceCallback))]
  public interface IClientService
  {
    /// <summary>
    /// Subscribe
    /// </summary>
    [OperationContract]
    bool Subscribe();

    /// <summary>
    /// Unsubcribe
    /// </summary>
    [OperationContract]
    bool Unsubscribe();

    /// <summary>
    /// Test
    /// </summary>
    [OperationContract]
    void TestSendMessage(string message);

    /// <summary>
    /// Keeps the session alive
    /// </summary>
    [OperationContract(IsOneWay = true)]
    void KeepAlive();

    /// <summary>
    /// Test, if the installation service is running
    /// </summary>
    [OperationContract]
    bool TestConnectionInstallService();

    /// <summary>
    /// Test, if the installation service can call the server
    /// </summary>
    /// <returns>true, it the service is running</returns>
    [OperationContract]
    bool TestConnectionInstallServiceServer();

    /// <summary>
    /// Install given Update to the host via Update Object
    /// </summary>
    /// <param name="update">Update which can be installed</param>
    [OperationContract]
    void Install(Update update);

    /// <summary>
    /// Installs all updates inside the update list.
    /// </summary>
    /// <param name="updateIdList">Identifiers of all updates that have to be installed</param>
    [OperationContract(IsOneWay = false, Name = "InstallUpdatesWithIdList")]
    void InstallUpdates(List<Guid> updateIdList);

    /// <summary>
    /// Installiert alle bei diesem Rechner aktuell zwingenden Updates
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "InstallUpdates")]
    void InstallUpdates();

    /// <summary>
    /// Adds an update to the service.
    /// </summary>
    /// <param name="potentialUpdateId">Update Guid</param>
    /// <param name="setupFolderPath">where the setup exists</param>
    /// <param name="emergency">Is Update marked as emergency</param>
    /// <param name="updateRight">the users update rights</param>
    /// <param name="userInteraction">the users user interaction mode</param>
    /// <returns>The guid of the update to identify it</returns>
    [OperationContract]
    Guid AddUpdate(Guid potentialUpdateId, string setupFolderPath, bool emergency, UpdateRight updateRight, UserInteraction userInteraction);

    /// <summary>
    /// Registers a potential update by setup code and name and returns the Guid that identifies it;
    /// that Guid can then be passed to AddUpdate as potentialUpdateId.
    /// </summary>
    [OperationContract]
    Guid AddPotentialUpdate(Guid setupCode, string updateName);

    /// <summary>
    /// Current list of all available (downloaded) updates, emergency/required and voluntary ones
    /// </summary>
    [OperationContract]
    IList<Update> GetAvailableUpdates();

    /// <summary>
    /// Current list of all available (downloaded) updates with update state
    /// </summary>
    [OperationContract]
    IList<UpdateWithState> GetAvailableUpdatesWithState();

    /// <summary>
    /// Mandatory updates and emergency packages for the actual parent process
    /// </summary>
    [OperationContract]
    IList<Update> GetAvailableUpdatesToInstall();

    /// <summary>
    /// Current list of all available potential updates, emergency/required and voluntary ones
    ///
    /// Wird vom FS benutzt, um Rechner zu prüfen, ob ein Update per
    /// UpdateGuaranteePolicy installiert werden darf/muß
    /// </summary>
    [OperationContract]
    IList<PotentialUpdate> GetPotentialUpdates();

    /// <summary>
    /// Determines the installed version of a product via its product id.
    /// </summary>
    /// <param name="productId">The product unique id</param>
    /// <returns>Installed version or null if it can not be determined</returns>
    [OperationContract(IsOneWay = false, Name = "GetInstalledVersionWithProductId")]
    Version GetInstalledVersion(string productId);

    /// <summary>
    /// Determines the installed version of a product via the appropriate setup code of the product id.
    /// </summary>
    /// <param name="setupCode"></param>
    /// <returns>Installed version or null if it can not be determined</returns>
    [OperationContract(IsOneWay = false, Name = "GetInstalledVersionWithSetupCode")]
    Version GetInstalledVersion(Guid setupCode);

    /// <summary>
    /// Determines the installed version of a wixbundle via the bundle guid.
    /// </summary>
    /// <param name="bundleGuid">Setupcode of the Setup</param>
    /// <returns>Installed version or null if it can not be determined</returns>
    [OperationContract(IsOneWay = false, Name = "GetInstalledVersionWithWixBundle")]
    Version GetInstalledVersionWixBundle(Guid bundleGuid);

    /// <summary>
    /// Is an installation running at the moment ?
    /// </summary>
    [OperationContract]
    bool IsInstallationRunning();

    /// <summary>
    /// Whether an update for a product is available or not
    /// </summary>
    /// <param name="productId">The product unique id</param>
    /// <returns>boolean</returns>
    [OperationContract]
    bool IsUpdateAvailable(string productId);

    /// <summary>
    /// Current installation state of an installed product according to the product id. An installation state
    /// of NA is returned if the product could not be found in the list of installed products
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetInstallationStateWithProductId")]
    InstallationState GetInstallationState(String productId);

    /// <summary>
    /// Current installation state of an installed product according to the model update id. An installation state
    /// of NA is returned if the product could not be found in the list of installed products
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetInstallationStateWithUpdateId")]
    InstallationState GetInstallationState(Guid updateId);

    /// <summary>
    /// Installation state of all previously installed products
    /// </summary>
    [OperationContract]
    IList<InstallationState> GetInstallationStates();

    /// <summary>
    /// Wird von Filialserver benutzt
    /// </summary>
    /// <param name="productId">Filial-Serverid</param>
    [OperationContract(IsOneWay = false, Name = "HasUpdateGuaranteeWithProductId")]
    bool HasUpdateGuarantee(String productId);

    /// <summary>
    /// Wird von Dongle benutzt
    /// </summary>
    /// <param name="setupCode">SetupCode, nicht Productcode</param>
    [OperationContract(IsOneWay = false, Name = "HasUpdateGuaranteeWithSetupCode")]
    bool HasUpdateGuarantee(Guid setupCode);

    /// <summary>
    /// Overloaded operations need distinct Name values in the WSDL, because WCF does not allow two
    /// operations with the same name in one contract; the WithProductId and WithSetupCode suffixes
    /// keep them apart, and renaming them breaks existing clients.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "UpdateGuaranteeModelWithProductId")]
    bool UpdateGuaranteeModel(String productId);

    /// <summary>
    /// Same check as the product id overload, but keyed by setup code rather than product id.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "UpdateGuaranteeModelWithSetupCode")]
    bool UpdateGuaranteeModel(Guid setupCode);

    /// <summary>
    /// Nullable return, so callers must handle a missing end date for the product's update
    /// entitlement period.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetEndOfUpdateGuaranteeWithProductId")]
    DateTime? GetEndOfUpdateGuarantee(String productId);

    /// <summary>
    /// Setup code variant of the entitlement end date query; the result may likewise be null.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetEndOfUpdateGuaranteeWithSetupCode")]
    DateTime? GetEndOfUpdateGuarantee(Guid setupCode);

    /// <summary>
    /// Returns the installation history of a product, limited by a HistoryAmount; its Name differs
    /// from the start version overload so both can exist in one contract.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetInstallationHistoryWithHistoryAmount")]
    IList<HistoryItem> GetInstallationHistory(String productId, HistoryAmount amount);

    /// <summary>
    /// Returns the installation history of a product by version, taking a start version instead of
    /// an amount.
    /// </summary>
    [OperationContract(IsOneWay = false, Name = "GetInstallationHistoryWithStartVersion")]
    IList<HistoryItem> GetInstallationHistory(String productId, Version startVersion);

  }


}
