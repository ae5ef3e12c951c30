/*
 * Wraps a duplex WCF net.tcp connection to the installation service at localhost on a chosen port.
 * The service operations all go through Call, which runs one request at a time under _callLock,
 * opens or reopens the channel through GetProxy, and turns service faults and transport failures
 * into the client's own exceptions. SubscribeNotifications starts a keep-alive timer that pings
 * the service on that same call path, while the nested Callback receives the service's pushes and
 * raises the public events. A transport failure or a Faulted channel ends the subscription and
 * raises NotificationConnectionLost, after which the caller must subscribe again; Dispose
 * unsubscribes if still subscribed and closes the channel.
 */
namespace Valvavel.InstallationService.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.Threading;

    using Valvavel.InstallationService.ClientServiceInterface;
    using Valvavel.InstallationService.Common;

    /// <summary>
    /// Duplex net.tcp client of the installation service on this machine. The service's callbacks
    /// raise the installation events; a dropped connection raises NotificationConnectionLost.
    /// </summary>
    public class InstallationServiceClient : IInstallationServiceClient
    {
        private const int DefaultPort = 8098;
        /// <summary>
        /// Bounds each of the two graceful closes in Dispose, so Dispose can wait about four
        /// seconds before it falls back to Abort.
        /// </summary>
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(2);
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards _factory, _proxy, _keepAliveTimer, _subscribed and _disposed. GetProxy takes it
        /// while _callLock is already held, so the lock order is _callLock then _lock; nothing here
        /// takes _callLock while holding _lock.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Serializes whole request/reply exchanges, covering both the callers' calls and the
        /// timer's keep-alive pings.
        /// </summary>
        private readonly object _callLock = new object();
        private readonly int _port;
        /// <summary>
        /// Created once and passed to every factory that GetProxy builds, so event subscriptions on
        /// this client survive reconnects.
        /// </summary>
        private readonly Callback _callback;
        private DuplexChannelFactory<IClientService> _factory;
        private IClientService _proxy;
        private Timer _keepAliveTimer;
        private bool _subscribed;
        private bool _disposed;

        /// <summary>
        /// Connects to the port the service wrote into the settings file (8098 when none).
        /// </summary>
        public InstallationServiceClient()
            : this(PathHelper.LastREPortNumber > 0 ? PathHelper.LastREPortNumber : DefaultPort)
        {
        }

        public InstallationServiceClient(int port)
        {
            // The port is not checked here; it is used only in the endpoint address and in
            // connection error messages.
            _port = port;
            _callback = new Callback(this);
        }

        /// <summary>
        /// Raised whenever the channel to the service opens, closes or faults.
        /// </summary>
        internal event EventHandler<ClientProxyStateChangedEventArgs> ProxyStateChanged;

        public NetworkCredential ProxyCredentials { get; set; }

        /// <summary>
        /// How often a subscribed client tells the service it is still there.
        /// </summary>
        internal TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// These events are raised by Callback on WCF threads, not on the caller's synchronization
        /// context, so handlers that touch UI must marshal themselves.
        /// </summary>
        public event EventHandler<InstallationProgressEventArgs> InstallationProgress;
        public event EventHandler<InstallationCompleteEventArgs> InstallationComplete;
        public event EventHandler<InstallationCompleteEventArgs> InstallationFailed;
        public event EventHandler<BootstrapperDownloadProgressEventArgs> BootstrapperDownloadProgress;
        public event EventHandler<BootstrapperDownloadCompleteEventArgs> BootstrapperDownloadComplete;
        public event EventHandler<BootstrapperDownloadCompleteEventArgs> BootstrapperDownloadFailed;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<DownloadCompleteEventArgs> DownloadComplete;
        public event EventHandler<DownloadCompleteEventArgs> DownloadFailed;
        public event EventHandler<DownloadAuthenticationRequiredEventArgs> DownloadAuthenticationRequired;
        public event EventHandler<NotificationConnectionLostEventArgs> NotificationConnectionLost;

        #region Installation/Update methods

        public Guid AddUpdate(string setupFolderPath, bool emergency, UpdateRight updateRight, UserInteraction userInteraction)
        {
            // A fresh Guid is generated on the client for every call and passed to the service;
            // the method returns whatever Guid the service replies with.
            return Call(s => s.AddUpdate(Guid.NewGuid(), setupFolderPath, emergency, updateRight, userInteraction));
        }

        public Guid AddPotentialUpdate(Guid setupCode, string updateName)
        {
            return Call(s => s.AddPotentialUpdate(setupCode, updateName));
        }

        public IList<IUpdate> GetAvailableUpdates()
        {
            // Cast is lazy and ToList forces it, so an element that does not implement IUpdate
            // throws InvalidCastException here. The caller receives its own list.
            return Call(s => s.GetAvailableUpdates()).Cast<IUpdate>().ToList();
        }

        public IList<IUpdateWithState> GetAvailableUpdatesWithState()
        {
            return Call(s => s.GetAvailableUpdatesWithState()).Cast<IUpdateWithState>().ToList();
        }

        public IList<IUpdate> GetAvailableUpdatesToInstall()
        {
            return Call(s => s.GetAvailableUpdatesToInstall()).Cast<IUpdate>().ToList();
        }

        public IList<PotentialUpdate> GetPotentialUpdates()
        {
            return Call(s => s.GetPotentialUpdates()).ToList();
        }

        public IList<HistoryItem> GetInstallationHistory(string productId, HistoryAmount amount)
        {
            return Call(s => s.GetInstallationHistory(productId, amount)).ToList();
        }

        public IList<HistoryItem> GetInstallationHistory(string productId, Version startVersion)
        {
            return Call(s => s.GetInstallationHistory(productId, startVersion)).ToList();
        }

        public InstallationState GetInstallationState(Guid updateId)
        {
            return Call(s => s.GetInstallationState(updateId));
        }

        public InstallationState GetInstallationState(string productId)
        {
            return Call(s => s.GetInstallationState(productId));
        }

        public IList<InstallationState> GetInstallationStates()
        {
            return Call(s => s.GetInstallationStates()).ToList();
        }

        public Version GetInstalledVersion(string productId)
        {
            return Call(s => s.GetInstalledVersion(productId));
        }

        public Version GetInstalledVersion(Guid setupCode)
        {
            return Call(s => s.GetInstalledVersion(setupCode));
        }

        public Version GetInstalledVersionWixBundle(Guid bundleGuid)
        {
            return Call(s => s.GetInstalledVersionWixBundle(bundleGuid));
        }

        public bool HasUpdateGuarantee(Guid setupCode)
        {
            return Call(s => s.HasUpdateGuarantee(setupCode));
        }

        public bool HasUpdateGuarantee(string productId)
        {
            return Call(s => s.HasUpdateGuarantee(productId));
        }

        public bool UpdateGuaranteeModel(Guid setupCode)
        {
            return Call(s => s.UpdateGuaranteeModel(setupCode));
        }

        public bool UpdateGuaranteeModel(string productId)
        {
            return Call(s => s.UpdateGuaranteeModel(productId));
        }

        public DateTime? GetEndOfUpdateGuarantee(string productId)
        {
            return Call(s => s.GetEndOfUpdateGuarantee(productId));
        }

        public DateTime? GetEndOfUpdateGuarantee(Guid setupCode)
        {
            return Call(s => s.GetEndOfUpdateGuarantee(setupCode));
        }

        public void InstallUpdate(Guid updateId)
        {
            InstallUpdates(new List<Guid> { updateId });
        }

        /// <summary>
        /// Installs the updates of the product that are to be installed, oldest version first.
        /// </summary>
        public void InstallUpdate(string productId)
        {
            // Makes two round trips: one to fetch the installable updates and one to install them.
            // For example, versions 2.1 and 2.0 of the product are sent as [2.0, 2.1]. When
            // nothing matches, an empty list is still sent.
            var updateIds = GetAvailableUpdatesToInstall().Where(u => u.ProductId == productId).OrderBy(u => u.Version).Select(u => u.UpdateId).ToList();
            InstallUpdates(updateIds);
        }

        public void InstallUpdates(IList<Guid> updateIdList)
        {
            // The list is copied into a concrete List<Guid> for the contract. GetProxy runs before
            // this lambda, so a null list throws ArgumentNullException only after the channel is
            // open, and that exception is not translated by Call.
            Call(s => s.InstallUpdates(new List<Guid>(updateIdList)));
        }

        public void InstallUpdates()
        {
            Call(s => s.InstallUpdates());
        }

        public bool IsUpdateAvailable(string productId)
        {
            return Call(s => s.IsUpdateAvailable(productId));
        }

        public bool IsInstallationRunning()
        {
            return Call(s => s.IsInstallationRunning());
        }

        #endregion

        #region Download methods

        // The service contract (IClientService) offers no download operations.

        public void CancelAllDownloads()
        {
            // Fails at once without opening a connection.
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public void CancelDownload(Guid downloadId)
        {
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public void DownloadFile(Uri url, string destination)
        {
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public void DownloadFile(Uri url, string destination, ref string eTag, ref string timestamp)
        {
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public Guid DownloadFileAsync(Uri url, string destination)
        {
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public void RestartDownloadFileAsync(Guid downloadId)
        {
            throw new NotSupportedException("The installation service offers no downloads.");
        }

        public IList<string> GetFeedbackFileList()
        {
            throw new NotSupportedException("The installation service offers no feedback files.");
        }

        #endregion

        #region Notification methods

        public void SubscribeNotifications()
        {
            // The subscription state changes only after the service accepts. A refusal throws and
            // leaves any earlier subscription and timer as they were.
            if (!Call(s => s.Subscribe()))
            {
                throw new InstallServiceClientException("The installation service refused the subscription.");
            }
            lock (_lock)
            {
                _subscribed = true;
                // A repeated subscribe keeps the existing timer, so only one keep-alive timer runs
                // at a time.
                if (_keepAliveTimer == null)
                {
                    // The due time and period are both read from KeepAliveInterval at creation.
                    // With the 30-second default, the first ping comes 30 s after subscribing and
                    // the next ones every 30 s after that. Changing the interval later has no
                    // effect until a new timer is created.
                    _keepAliveTimer = new Timer(_ => KeepAlive(), null, KeepAliveInterval, KeepAliveInterval);
                }
            }
        }

        public void UnsubscribeNotifications()
        {
            lock (_lock)
            {
                // Clearing the flag before the remote call means that if Unsubscribe fails,
                // OnConnectionLost finds no subscription and does not raise
                // NotificationConnectionLost.
                _subscribed = false;
                _keepAliveTimer?.Dispose();
                _keepAliveTimer = null;
            }
            Call(s => s.Unsubscribe());
        }

        public void SendTestNotification()
        {
            // The machine name is formatted with the invariant culture, so the text does not
            // depend on the client's locale.
            Call(s => s.TestSendMessage(string.Format(CultureInfo.InvariantCulture, "Test notification from {0}", Environment.MachineName)));
        }

        #endregion

        public void Dispose()
        {
            Timer timer;
            DuplexChannelFactory<IClientService> factory;
            bool subscribed;
            lock (_lock)
            {
                if (_disposed)
                    return;
                // A second Dispose returns here. After this point GetProxy throws
                // ObjectDisposedException, which Call reports as a connection exception.
                _disposed = true;
                timer = _keepAliveTimer;
                _keepAliveTimer = null;
                subscribed = _subscribed;
                _subscribed = false;
                factory = _factory;
                _factory = null;
            }
            // The closes below run after _lock is released, so other threads that take _lock are
            // not held up for the length of the close timeouts.
            timer?.Dispose();
            if (factory == null)
                return;
            try
            {
                // Unsubscribe is sent only when a subscription existed and both factory and
                // channel are still open; otherwise the code goes straight to closing.
                if (subscribed && factory.State == CommunicationState.Opened && ((ICommunicationObject)_proxy).State == CommunicationState.Opened)
                {
                    _proxy.Unsubscribe();
                }
                ((ICommunicationObject)_proxy).Close(CloseTimeout);
                factory.Close(CloseTimeout);
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, "closing the connection");
                // If the graceful close fails, Abort tears down the channel and factory without
                // waiting. Failures from Abort are only logged, so Dispose does not throw.
                try
                {
                    ((ICommunicationObject)_proxy)?.Abort();
                    factory.Abort();
                }
                catch (Exception abortException)
                {
                    Logger.Debug(abortException, "aborting the connection");
                }
            }
        }

        private void KeepAlive()
        {
            try
            {
                // Runs on a thread-pool timer thread and waits on _callLock behind any request in
                // progress. A transport failure has already passed through OnConnectionLost inside
                // Call, which stops this timer.
                Call(s => s.KeepAlive());
            }
            catch (InstallServiceClientException ex)
            {
                // Logging here keeps a failed ping from escaping on the timer thread.
                Logger.Warn(ex, "keep alive failed");
            }
        }

        private T Call<T>(Func<IClientService, T> operation)
        {
            try
            {
                // One call at a time on the channel: the keep-alive timer must not interleave
                // with a request that waits for its reply.
                lock (_callLock)
                {
                    return operation(GetProxy());
                }
            }
            catch (FaultException fault)
            {
                // This catch must stay before the broader one: FaultException derives from
                // CommunicationException, and a fault is a reply from a live service, so it does
                // not count as a lost connection.
                throw new InstallServiceClientException(fault.Message, fault);
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is IOException || ex is SocketException || ex is ObjectDisposedException)
            {
                // The catch runs after _callLock is released, because the lock statement lies
                // inside the try. OnConnectionLost takes only _lock. Example message: "The
                // installation service can't be reached on port 8098: ...".
                OnConnectionLost();
                throw new InstallServiceClientConnectionException("The installation service can't be reached on port " + _port + ": " + ex.Message, ex);
            }
        }

        private void Call(Action<IClientService> operation)
        {
            // Reuses the generic path so void operations get the same locking and exception
            // mapping; the true result is discarded.
            Call<bool>(s =>
            {
                operation(s);
                return true;
            });
        }

        private IClientService GetProxy()
        {
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException(GetType().Name);
                // An open channel is reused; a Faulted or Closed one causes the whole factory to
                // be rebuilt.
                if (_proxy != null && ((ICommunicationObject)_proxy).State == CommunicationState.Opened)
                    return _proxy;

                // Aborting the old factory first discards its faulted channel before a replacement
                // is built.
                _factory?.Abort();
                var binding = new NetTcpBinding(SecurityMode.Transport);
                var address = new EndpointAddress(string.Format(CultureInfo.InvariantCulture, "net.tcp://localhost:{0}/LannetraTallatix/InstallationServiceClientService", _port));
                _factory = new DuplexChannelFactory<IClientService>(new InstanceContext(_callback), binding, address);
                _proxy = _factory.CreateChannel();
                var channel = (ICommunicationObject)_proxy;
                // The handlers are attached before Open, so the Opened transition of this channel
                // also reaches OnProxyStateChanged.
                channel.Opened += (s, e) => OnProxyStateChanged(CommunicationState.Opened, channel);
                channel.Closed += (s, e) => OnProxyStateChanged(CommunicationState.Closed, channel);
                channel.Faulted += (s, e) => OnProxyStateChanged(CommunicationState.Faulted, channel);
                channel.Open();
                return _proxy;
            }
        }

        private void OnProxyStateChanged(CommunicationState state, ICommunicationObject channel)
        {
            Logger.Debug("proxy state: " + state);
            ProxyStateChanged?.Invoke(this, new ClientProxyStateChangedEventArgs { State = state });
            // Only Faulted counts as a lost connection. A Closed state, as after Dispose or a
            // normal close, raises ProxyStateChanged alone.
            if (state == CommunicationState.Faulted)
            {
                OnConnectionLost();
            }
        }

        /// <summary>
        /// A subscription whose connection dropped: the notifications are lost until the client
        /// subscribes again.
        /// </summary>
        private void OnConnectionLost()
        {
            lock (_lock)
            {
                // Both Call and the Faulted handler can report the same outage. The flag makes
                // only the first report raise NotificationConnectionLost, and only while
                // subscribed.
                if (!_subscribed)
                    return;
                _subscribed = false;
                _keepAliveTimer?.Dispose();
                _keepAliveTimer = null;
            }
            Logger.Warn("connection to the installation service lost");
            // The event is raised after the lock is released, so a handler that blocks or calls
            // back into the client does not keep _lock held.
            NotificationConnectionLost?.Invoke(this, new NotificationConnectionLostEventArgs());
        }

        /// <summary>
        /// Receives the service's callbacks and raises the client's events.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class Callback : IClientServiceCallback
        {
            private readonly InstallationServiceClient _client;

            public Callback(InstallationServiceClient client)
            {
                _client = client;
            }

            public void SendInstallationProgress(InstallationProgress progress)
            {
                // Copies the progress fields into fresh event args for each callback.
                _client.InstallationProgress?.Invoke(_client, new InstallationProgressEventArgs { Update = progress.Update, TotalTicks = progress.TotalTicks, CurrentTicks = progress.CurrentTicks, Action = progress.Action });
            }

            public void SendInstallationResult(InstallationResult result)
            {
                var args = new InstallationCompleteEventArgs { Update = result.Update, Result = result.Result, Error = result.Error, Exitcode = result.Exitcode };
                // Only Ok, RebootRequiered and AlreadyInstalled count as success. For example,
                // RebootRequiered raises InstallationComplete, while Canceled, ProcessRunning or
                // MajorSkipped raise InstallationFailed with the same args.
                var succeeded = result.Result == ActionResult.Ok || result.Result == ActionResult.RebootRequiered || result.Result == ActionResult.AlreadyInstalled;
                (succeeded ? _client.InstallationComplete : _client.InstallationFailed)?.Invoke(_client, args);
            }

            public void OnTestMessage(string message, DateTime timestamp)
            {
                // Test messages raise no event and are only logged; the timestamp is written in
                // round-trip format.
                Logger.Info(string.Format(CultureInfo.InvariantCulture, "test message from the installation service at {0:O}: {1}", timestamp, message));
            }
        }
    }
}
