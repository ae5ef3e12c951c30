namespace Valvavel.InstallationService.Client
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    using Valvavel.InstallationService.Common;

    /// <summary>
    /// Client facade for the installation service; implementations own a service connection and
    /// must be disposed to release it.
    /// </summary>
    public interface IInstallationServiceClient : IDisposable
    {
        /// <summary>
        /// Credentials for an HTTP proxy between the client and download sources; set them before
        /// starting downloads that need them.
        /// </summary>
        NetworkCredential ProxyCredentials { get; set; }

        #region Installation/Update methods

        /// <summary>
        /// This function registers potential updates that become updates after a restore of setup files from a backup
        /// </summary>
        /// <param name="setupFolderPath">folder which contains HMDA_*.txt files. Their content defines the packages that will be added</param>
        /// <param name="emergency">optional override for Emergency flag in txt files, to ensure no file download conflicts</param>
        /// <param name="updateRight">optional override for UpdateRight attribute in txt files, to ensure no file download conflicts</param>
        /// <param name="userInteraction">optional override for UserInteraction attribute in txt files, to ensure no file download conflicts</param>
        /// <returns>id of the added update</returns>
        Guid AddUpdate(string setupFolderPath, bool emergency, UpdateRight updateRight, UserInteraction userInteraction);

        /// <summary>
        /// This function registers a potential update for the given setup code.
        /// </summary>
        /// <param name="setupCode">SetupCode identifies a specific diadem package (managed by a wix bundle)</param>
        /// <param name="updateName">name of the potential update</param>
        /// <returns>id of the added potential update</returns>
        Guid AddPotentialUpdate(Guid setupCode, string updateName);

        /// <summary>
        /// This function returns a list of updates that are available and that the current user is authorized to install.
        /// </summary>
        /// <returns>list of available updates for the current user</returns>
        IList<IUpdate> GetAvailableUpdates();

        /// <summary>
        /// This function returns a list of updates that are available and that the current user is authorized to install.
        /// </summary>
        /// <returns>list of available updates for the current user</returns>
        IList<IUpdateWithState> GetAvailableUpdatesWithState();

        /// <summary>
        /// This function returns a list of IUpdates that are available and that the current user is authorized to install.
        /// Only one update per product (including its global prerequisites) will be returned, the most recent one.
        ///
        /// As each update also participates in the GetAvailableUpdates (i.e. one entry for each update package), the user may choose different updates to install 
        /// </summary>
        /// <returns>list of freshest available updates for the current user</returns>
        IList<IUpdate> GetAvailableUpdatesToInstall();

        /// <summary>
        /// This function returns a list of the available potential updates.
        /// </summary>
        /// <returns>list of potential updates</returns>
        IList<PotentialUpdate> GetPotentialUpdates();

        /// <summary>
        /// This function returns the installation history.
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <param name="amount">Amount of requested results.</param>
        /// <returns>list of HistoryItems</returns>
        IList<HistoryItem> GetInstallationHistory(string productId, HistoryAmount amount);

        /// <summary>
        /// This function returns the installation history.
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <param name="startVersion">Only show update beginning from this version.</param>
        /// <returns>list of HistoryItems</returns>
        IList<HistoryItem> GetInstallationHistory(string productId, Version startVersion);

        /// <summary>
        /// Get installation state by update id (installation state + additional information like running, cancel requested, cancel possible etc.) for one installation
        /// </summary>
        /// <param name="updateId">Update-Id</param>
        /// <returns>InstallationState</returns>
        InstallationState GetInstallationState(Guid updateId);

        /// <summary>
        /// Get installation state by productId (installation state + additional information like running, cancel requested, cancel possible etc.) for one installation
        /// </summary>
        /// <param name="productId">ProductId</param>
        /// <returns>InstallationState</returns>
        InstallationState GetInstallationState(string productId);

        /// <summary>
        /// Get installation state (installation state + additional information like running, cancel requested, cancel possible etc.)
        /// </summary>
        /// <returns>List of InstallationStates</returns>
        IList<InstallationState> GetInstallationStates();

        /// <summary>
        /// determines if there is an installed version for a specific product
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <returns>installed version for given ProductId or null if not found</returns>
        Version GetInstalledVersion(string productId);

        /// <summary>
        /// Returns the installed version for a diadem package
        /// </summary>
        /// <param name="setupCode">SetupCode identifies a specific diadem package (managed by a wix bundle)</param>
        /// <returns>installed version of the package with given setupCode or null if not found</returns>
        Version GetInstalledVersion(Guid setupCode);

        /// <summary>
        /// This function returns the installed version for a specific wix bundle
        /// </summary>
        /// <param name="bundleGuid">BundleCode identifies a specific wix bundle</param>
        /// <returns>installed version of the package with given guid or null if not found</returns>
        Version GetInstalledVersionWixBundle(Guid bundleGuid);

        /// <summary>
        /// This function determines the Model update guarantee for a product by setup code
        /// </summary>
        /// <param name="setupCode">SetupCode which identifies a diadem package (wix bundle).</param>
        /// <returns>if given product has an update guarantee</returns>
        bool HasUpdateGuarantee(Guid setupCode);

        /// <summary>
        /// This function determines the Model update guarantee for a product by product ID
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <returns>if given product has an update guarantee</returns>
        bool HasUpdateGuarantee(string productId);

        /// <summary>
        /// check for Model update guarantee through client install service
        /// </summary>
        /// <param name="setupCode">SetupCode which identifies a diadem package (wix bundle).</param>
        /// <returns>if given product has an update guarantee</returns>
        bool UpdateGuaranteeModel(Guid setupCode);

        /// <summary>
        /// check for Model update guarantee through client install service
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <returns>if given product has an update guarantee</returns>
        bool UpdateGuaranteeModel(string productId);

        /// <summary>
        /// This function determines the end of Model update guarantee for a product
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <returns>DateTime of end of update guarantee or null if no update guarantee available</returns>
        DateTime? GetEndOfUpdateGuarantee(string productId);

        /// <summary>
        /// This function determines the end of Model update guarantee for a product by setup code
        /// </summary>
        /// <param name="setupCode">SetupCode identifies a diadem package.</param>
        /// <returns>DateTime of end of update guarantee or null if no update guarantee available</returns>
        DateTime? GetEndOfUpdateGuarantee(Guid setupCode);

        /// <summary>
        /// This function installs the specified update.
        /// </summary>
        /// <param name="updateId">identifies the update that will be installed</param>
        void InstallUpdate(Guid updateId);

        /// <summary>
        /// This function installs all updates until the specified update.
        /// </summary>
        /// <param name="productId">identifies the update that will be installed</param>
        void InstallUpdate(string productId);

        /// <summary>
        /// This function installs the updates specified in the given list of update ids.
        /// </summary>
        /// <param name="updateIdList">identifies the updates that will be installed</param>
        void InstallUpdates(IList<Guid> updateIdList);

        /// <summary>
        /// This function installs all updates.
        /// </summary>
        void InstallUpdates();

        /// <summary>
        /// checks for updates
        /// </summary>
        /// <param name="productId">ProductID of Msi or Wix package (obtained from installed product via MsiGetProductInfo/ApplicationContext.)</param>
        /// <returns>if update available or not</returns>
        bool IsUpdateAvailable(string productId);

        /// <summary>
        /// This function determines if an installation is already running.
        /// </summary>
        /// <returns>if installation is running or not</returns>
        bool IsInstallationRunning();

        #endregion

        #region Download methods

        /// <summary>
        /// This function cancels all running downloads
        /// </summary>
        void CancelAllDownloads();

        /// <summary>
        /// This function cancels a running download
        /// </summary>
        void CancelDownload(Guid downloadId);

        /// <summary>
        /// This function downloads a file from the given url and saves it at the given destination
        /// </summary>
        /// <param name="url">URL to download file from</param>
        /// <param name="destination">destination path to save file</param>
        void DownloadFile(Uri url, string destination);

        /// <summary>
        /// This function downloads a file from the given url and saves it at the given destination.
        /// The eTag of the version to be downloaded is written in the string eTag.
        /// </summary>
        /// <param name="url">URL to download file from</param>
        /// <param name="destination">destination path to save file</param>
        /// <param name="eTag">output: eTag (in http) of the version that is downloaded (or null in case of ftp)</param>
        /// <param name="timestamp">output: timestamp (in ftp) of the version that is downloaded (or null in case of http)</param>
        void DownloadFile(Uri url, string destination, ref string eTag, ref string timestamp);

        /// <summary>
        /// This function downloads a file from the given url and saves it at the given destination
        /// </summary>
        /// <param name="url">URL to download file from</param>
        /// <param name="destination">destination path to save file</param>
        /// <returns>the id of an asynchronous download</returns>
        Guid DownloadFileAsync(Uri url, string destination);

        /// <summary>
        /// This function restarts a previously canceled download. Service holds a cache of downloads for x seconds (configurable). If this timespan is exceeded
        /// the download progress cannot be restarted.
        /// </summary>
        /// <param name="downloadId">the id of a previously canceled download</param>
        void RestartDownloadFileAsync(Guid downloadId);

        /// <summary>
        /// This function returns a list of available feedback files.
        /// </summary>
        /// <returns>list of feedback files</returns>
        IList<string> GetFeedbackFileList();

        #endregion

        #region Notification methods

        /// <summary>
        /// This function subscribes for notifications.
        /// </summary>
        void SubscribeNotifications();

        /// <summary>
        /// This function unsubscribes for notifications.
        /// </summary>
        void UnsubscribeNotifications();

        /// <summary>
        /// This function sends a test notification.
        /// </summary>
        void SendTestNotification();

        #endregion

        #region InstallEvents

        /// <summary>
        /// Raised repeatedly while an installation runs; handlers may run on a callback thread
        /// rather than the caller's thread.
        /// </summary>
        event EventHandler<InstallationProgressEventArgs> InstallationProgress;
        /// <summary>
        /// InstallationComplete and InstallationFailed share one argument type, so a handler can
        /// serve both; which event fired is the only sign of success.
        /// </summary>
        event EventHandler<InstallationCompleteEventArgs> InstallationComplete;
        /// <summary>
        /// Raised instead of InstallationComplete when an installation does not succeed; subscribe
        /// to both to learn every outcome.
        /// </summary>
        event EventHandler<InstallationCompleteEventArgs> InstallationFailed;

        /// <summary>
        /// Bootstrapper download events are kept apart from plain file downloads, so progress from
        /// the two sources does not mix.
        /// </summary>
        event EventHandler<BootstrapperDownloadProgressEventArgs> BootstrapperDownloadProgress;
        /// <summary>
        /// BootstrapperDownloadComplete and BootstrapperDownloadFailed share an argument type; the
        /// event raised marks the outcome.
        /// </summary>
        event EventHandler<BootstrapperDownloadCompleteEventArgs> BootstrapperDownloadComplete;
        /// <summary>
        /// Raised instead of BootstrapperDownloadComplete when a bootstrapper download ends without
        /// success.
        /// </summary>
        event EventHandler<BootstrapperDownloadCompleteEventArgs> BootstrapperDownloadFailed;

        /// <summary>
        /// Progress for downloads started through DownloadFile or DownloadFileAsync; match events
        /// to calls by the id DownloadFileAsync returns.
        /// </summary>
        event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        /// <summary>
        /// DownloadComplete and DownloadFailed share one argument type; a cancelled download may
        /// end in either, depending on the service.
        /// </summary>
        event EventHandler<DownloadCompleteEventArgs> DownloadComplete;
        /// <summary>
        /// Raised instead of DownloadComplete when a download ends without success; a download
        /// cancelled with CancelDownload can be resumed with RestartDownloadFileAsync only while
        /// the service still caches it.
        /// </summary>
        event EventHandler<DownloadCompleteEventArgs> DownloadFailed;
        /// <summary>
        /// Raised when a download source asks for credentials; the handler should supply them, for
        /// example through ProxyCredentials, before the download can go on.
        /// </summary>
        event EventHandler<DownloadAuthenticationRequiredEventArgs> DownloadAuthenticationRequired;

        /// <summary>
        /// Raised when the notification channel drops; after this no further progress or completion
        /// events arrive until SubscribeNotifications is called again.
        /// </summary>
        event EventHandler<NotificationConnectionLostEventArgs> NotificationConnectionLost;

        #endregion
    }
}
