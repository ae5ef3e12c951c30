/*
 * Serves the installation service's client contract: per-session instances answer queries by
 * delegating to UpdateController, InformationManager and PotentialUpdateController, and turn any
 * exception into a logged default value. Install requests are matched against the server's
 * available updates and pushed onto one static BlockingCollection. A single background task,
 * started in the static constructor, drains that queue in order and checks each update before
 * handing it to InstallationService. Results of queued installs go out through
 * InstallationService.SendResultToClient rather than back to the caller, while subscribed clients'
 * callback channels sit in a shared static list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using NLog;
using Valvavel.InstallationService.ClientServiceInterface;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// PerSession gives each client session its own instance through the public constructor, so all
    /// state shared between sessions is kept in static fields. Reentrant lets the service take
    /// further calls while a call into a client callback is still outstanding.
    /// </summary>
    [ServiceBehavior(Namespace = "https://vendor.example/installationservice", ConcurrencyMode = ConcurrencyMode.Reentrant,
        InstanceContextMode = InstanceContextMode.PerSession)]
    public class ClientService : IClientService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cache behind MachineName, filled on first read from
        /// ConfigurationManager.ServerMachineName.
        /// </summary>
        private static string _machineName;

        private const string LogAttribute = "SERVER";

        /// <summary>
        /// Compared with update.SetupCode.ToString() after upper-casing; Guid.ToString() yields
        /// lowercase hex with hyphens and no braces, so upper-casing gives exactly this form.
        /// Updates with this setup code skip the major-version check and the managed-admin-mode
        /// refusal.
        /// </summary>
        private const string ElsterWixBundleCode = "690CFEBD-8657-4CB2-A092-CB01328B36B7";

        /// <summary>
        /// Shared by every session; Install is the producer and StartInstallation the only
        /// consumer.
        /// </summary>
        private static readonly BlockingCollection<Update> InstallationQueue;

        /// <summary>
        /// Callback channels of clients that called Subscribe, shared by every session.
        /// </summary>
        private static readonly List<IClientServiceCallback> _subscribers;

        public ClientService()
        {
            Logger.Info("ClientService created");
            // Runs for every new session and once more for the lazily created Instance, so the
            // watcher is re-enabled each time a client connects.
            FileSystemNotificationService.Instance.EnableFileSystemWatcher();
        }

        static ClientService()
        {
            // The static constructor runs before any static member is first used, so _instance,
            // the subscriber list and the queue all exist before Instance or Install can touch
            // them.
            _instance = new Lazy<ClientService>(delegate() {
 					return new ClientService(); });
            _subscribers = new List<IClientServiceCallback>();
            InstallationQueue = new BlockingCollection<Update>();
            // The consumer is started exactly once per process and blocks a thread-pool thread
            // while it waits for queued updates.
            Task.Factory.StartNew(() => StartInstallation(InstallationQueue));
            PathHelper.NetsetupLogger.Info("Installationqueue started");
        }

        private static void StartInstallation(BlockingCollection<Update> updates)
        {
            // GetConsumingEnumerable removes each update as it yields it and blocks while the
            // queue is empty, so updates from this queue are installed strictly one after another.
            foreach (var update in updates.GetConsumingEnumerable())
            {
                // Updates the failing-updates repository blocks are dropped without any result
                // being sent to the client.
                if (!FailingUpdatesRepository.CanInstallUpdate(update))
                {
                    continue;
                }
                var installedVersion = MsiHelper.GetInstalledVersion(update.SetupCode);
                if (!update.SetupCode.ToString().ToUpperInvariant().Equals(ElsterWixBundleCode))
                {
                    // Example: installed 3.2 and update 4.0 have majors 3 and 4, so the update is
                    // refused with MajorSkipped; installed 5.0 against update 4.9 is refused the
                    // same way, because only equality of the majors is tested.
                    if (!installedVersion.Major.Equals(update.Version.Major))
                    {
                        InstallationService.SendResultToClient(
                            new InstallationCompleteEventArgs()
                            {
                                Error = null,
                                Result = ActionResult.MajorSkipped,
                                Update = update
                            });

                        PathHelper.NetsetupLogger.Info($@"Major push prevented, major version change detected or installed version larger than update version. Update version: '{update.Name}' - '{update.Version}' - '{update.SetupCode}'");
                        continue;
                    }
                }


                // Example: installed 4.2.0 against update 4.1.5, or against 4.2.0 itself, ends
                // here with AlreadyInstalled.
                if (installedVersion >= update.Version)
                {
                    // already installed, might the update-setup restarts -> installing update in a loop
                    InstallationService.SendResultToClient(
                        new InstallationCompleteEventArgs()
                        {
                            Error = new Exception("Die Aktualisierung ist bereits installiert"),
                            Result = ActionResult.AlreadyInstalled,
                            Update = update
                        });
                    PathHelper.NetsetupLogger.Info(
                        $@"Update '{update.Name}' - '{update.Version}' - '{update.SetupCode}' skipped because version '{installedVersion}' allready installed");
                    continue;
                }

                // The update names a process in WaitForExit; while it runs, the update is refused
                // with ProcessRunning instead of being held back.
                if (ProcessHelper.IsProcessRunning(update.WaitForExit))
                {
                    InstallationService.SendResultToClient(
                        new InstallationCompleteEventArgs()
                        {
                            Error = new Exception("Bitte beenden Sie die Anwendung, damit die Installation ausgeführt werden kann: " + update.WaitForExit),
                            Result = ActionResult.ProcessRunning,
                            Update = update
                        });
                    PathHelper.NetsetupLogger.Info($@"Update '{update.Name}' - '{update.Version}' - '{update.SetupCode}' skipped because running process '{update.WaitForExit}'");
                    continue;
                }

                // In managed admin mode, a client-server product not yet flagged installable is
                // refused, so the client is told UpdateNotInstallableByClient; updates with the
                // ElsterWixBundleCode setup code are exempt.
                if (AdminModeHelper.IsManagedAdminMode(PathHelper.NetSetupFolder))
                {
                    if (!update.SetupCode.ToString().ToUpperInvariant().Equals(ElsterWixBundleCode) &&
                        update.IsClientServerProduct && !update.IsInstallable)
                    {
                        InstallationService.SendResultToClient(
                            new InstallationCompleteEventArgs()
                            {
                                Error = null,
                                Result = ActionResult.UpdateNotInstallableByClient,
                                Update = update
                            });

                        PathHelper.NetsetupLogger.Info(
                            $@"The update cannot be installed by the client. Contact your administrator. Update version: '{update.Name}' - '{update.Version}' - '{update.SetupCode}'");
                        continue;
                    }
                }

                try
                {
                    // Both running flags are raised before installing so IsInstallationRunning
                    // reports true meanwhile; the finally block lowers them again even when
                    // InstallUpdate throws.
                    MsiHelper.SetInstallationRunning(true);
                    InstallationManager.IsInstallationRunning = true;
                    InstallationService.Instance.InstallUpdate(update);
                    // The version is read again after installing, and only an install that reached
                    // update.Version marks a client-server update as installable.
                    installedVersion = MsiHelper.GetInstalledVersion(update.SetupCode);
                    var versionOK = installedVersion >= update.Version;
                    if (versionOK && update.IsClientServerProduct)
                    {
                        SetClientServerUpdateAsInstallable(update.UpdateId);
                    }
                    Logger.Debug($@"Installed version of '{update.Name}' is now '{installedVersion}'");
                }
                catch (Exception e)
                {
                    // Swallowing the exception keeps the consumer loop alive for the next queued
                    // update.
                    Logger.Error(e, LogAttribute);
                }
                finally
                {
                    MsiHelper.SetInstallationRunning(false);
                    InstallationManager.IsInstallationRunning = false;
                }
            }
        }

        // A client is known by its session: Mono's WCF hands out a new callback proxy per operation,
        // and its proxies never report Equals.
        private static bool IsSameSubscriber(IClientServiceCallback subscriber, IClientServiceCallback callback)
        {
            // A callback that is not an IContextChannel yields a null session id, and then only
            // reference equality can match.
            var sessionId = (callback as IContextChannel)?.SessionId;
            return ReferenceEquals(subscriber, callback) || (sessionId != null && sessionId == (subscriber as IContextChannel)?.SessionId);
        }

        private static void SetClientServerUpdateAsInstallable(Guid updateId)
        {
            // The watcher is turned off while UpdateController writes the installable flag and
            // turned back on afterwards.
            FileSystemNotificationService.Instance.DisableFileSystemWatcher();
            UpdateController.SetClientServerUpdateAsInstallable(updateId);
            FileSystemNotificationService.Instance.EnableFileSystemWatcher();
        }

        private static void GetServerMachineName()
        {
            _machineName = ConfigurationManager.ServerMachineName;
        }

        #region Singleton implementation

        private static Lazy<ClientService> _instance;

        public static ClientService Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        #endregion

        #region Properties

        public static string MachineName
        {
            get
            {
                // A null or empty cache triggers a reload, so the configuration is read again on
                // each access until it returns a non-empty name.
                if (string.IsNullOrEmpty(_machineName))
                {
                    GetServerMachineName();
                }
                return _machineName;
            }
        }

        /// <summary>
        /// Hands out the live shared list, not a copy, so changes made through it alter the
        /// subscribers seen by every session.
        /// </summary>
        public static IList<IClientServiceCallback> Subscribers { get { return _subscribers; } }

        #endregion

        #region Implementation of IClientService

        /// <summary>
        /// Returns true without doing anything; a successful round trip is the whole answer.
        /// </summary>
        public bool TestConnectionInstallService()
        {
            return true;
        }

        public bool Subscribe()
        {
            try
            {
                // With no current operation context, OperationContext.Current is null; the
                // resulting exception is caught below and reported as false.
                var callback = OperationContext.Current.GetCallbackChannel<IClientServiceCallback>();
                // A client already present is not added twice, and the call still returns true.
                if (((callback != null) && !_subscribers.Any(subscriber => IsSameSubscriber(subscriber, callback))))
                {
                    _subscribers.Add(callback);
                    Logger.Info(
                        $@"New subscription with session id '{OperationContext.Current.SessionId}'. Number of subscriptions now is: '{_subscribers.Count}'");
                }
                else
                {
                    Logger.Debug($@"Subscription with session id '{OperationContext.Current.SessionId}' allready subscribed");
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn($@"Subsribe failed. Exception: {e}");
                return false;
            }
        }

        public bool Unsubscribe()
        {
            try
            {
                var callback = OperationContext.Current.GetCallbackChannel<IClientServiceCallback>();
                if (_subscribers.Any(subscriber => IsSameSubscriber(subscriber, callback)))
                {
                    // RemoveAll drops every entry that matches, so several entries for one session
                    // all go at once.
                    _subscribers.RemoveAll(subscriber => IsSameSubscriber(subscriber, callback));
                    Logger.Info(
                        $@"Removed subscribtion with session id '{OperationContext.Current.SessionId}'. Number of subsribers now is: '{_subscribers.Count}'");
                }
                else
                {
                    Logger.Debug($@"Removing subscription with session id '{OperationContext.Current.SessionId}' not possible since not found");
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn($@"Unsubsribe failed. Exception: {e}");
                return false;
            }
        }

        public void TestSendMessage(string message)
        {
            // Iterating a ToList copy allows Remove on _subscribers inside the loop without
            // invalidating the enumeration.
            _subscribers.ToList().ForEach(delegate(IClientServiceCallback callback)
            {
                // Channels that are not Opened are pruned without being called.
                if (((ICommunicationObject)callback).State == CommunicationState.Opened)
                {
                    try
                    {
                        callback.OnTestMessage(message, DateTime.Now);
                    }
                    catch (Exception)
                    {
                        // A callback that throws is removed, so one broken client does not receive
                        // later messages.
                        _subscribers.Remove(callback);
                    }
                }
                else
                {
                    _subscribers.Remove(callback);
                }
            });
        }

        public void KeepAlive()
        {
            try
            {
                // Only logs the session id; the value of the call is the round trip itself, and
                // the catch logs and rethrows.
                Logger.Debug($"Keep alive for session id '{OperationContext.Current.SessionId}'");
            }
            catch
            {
                Logger.Debug("Keep alive catch");
                throw;
            }
        }

        public bool TestConnectionInstallServiceServer()
        {
            return false;
        }

        public void Install(Update update)
        {
            // The client's object serves only for its UpdateId; the server's own copy from
            // GetAvailableUpdates is what gets queued, and a null update short-circuits to null.
            var knownUpdate = update == null
                ? null
                : GetAvailableUpdates().FirstOrDefault(available => available.UpdateId == update.UpdateId);
            if (knownUpdate == null)
            {
                // The null-conditional keeps the log call from throwing when update is null,
                // leaving the id blank.
                Logger.Warn($@"Update '{update?.UpdateId}' is not an available update and is not added to the installation queue");
                return;
            }
            Logger.Debug($@"Adding update '{knownUpdate.Name}' - '{knownUpdate.SetupCode}' to installation queue");
            // Add returns at once; installation happens on the consumer task, and its outcome
            // reaches clients only through SendResultToClient.
            InstallationQueue.Add(knownUpdate);
        }

        public void InstallUpdates(List<Guid> updateIdList)
        {
            if (updateIdList == null)
            {
                return;
            }

            // Ids with no available update are ignored silently; Install then looks each found
            // update up again by its UpdateId.
            var updates = GetAvailableUpdates().ToList().
                Where(update => updateIdList.Contains(update.UpdateId)).ToList();

            updates.ForEach(i=> Install(i));
        }

        public void InstallUpdates()
        {
            // Only updates not in Skipped or UnprocessableUpdateDetected state and not marked
            // RunAtServer are queued.
            var updates = GetAvailableUpdatesToInstall().ToList().
                                Where(update => update.RunAtServer == false).ToList();
            updates.ForEach(i => Install(i));
        }

        public Guid AddUpdate(Guid potentialUpdateId, string setupFolderPath, bool emergency, UpdateRight updateRight, UserInteraction userInteraction)
        {
            try
            {
                // The watcher is off while the update is copied into the updates folder.
                FileSystemNotificationService.Instance.DisableFileSystemWatcher();
                var update = UpdateController.CopyUpdateToUpdatesFolder(potentialUpdateId, setupFolderPath, updateRight, userInteraction);
                FileSystemNotificationService.Instance.EnableFileSystemWatcher();
                // A null result from the copy is reported to the client as Guid.Empty.
                return update == null ? Guid.Empty : update.UpdateId;
            }
            catch(FaultException)
            {
                // FaultExceptions pass through unchanged; every other exception is logged and
                // wrapped in a FaultException whose message carries the original one.
                throw;
            }
            catch(Exception e)
            {
                Logger.Error(e, LogAttribute);
                throw new FaultException("Fehler: " + e.Message);
            }
        }

        public Guid AddPotentialUpdate(Guid setupCode, string updateName)
        {
            try
            {
                // The new PotentialUpdate's UpdateId is returned, and Guid.Empty signals a failure
                // to store it.
                var potentialUpdate = new PotentialUpdate(setupCode, updateName);
                Valvavel.InstallationService.Common.PotentialUpdateController.AddPotentialUpdate(potentialUpdate);
                return potentialUpdate.UpdateId;
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);                
                return Guid.Empty;
            }
        }
        
        public IList<Update> GetAvailableUpdates()
        {
            try
            {
                var list = UpdateController.GetAvailableUpdates().ToList();
                // Each element is cast to Update; any failure, including a failed cast, yields an
                // empty list, which Install treats as an unknown update.
                return list.ConvertAll(x => (Update) x);
            }
            catch(Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new List<Update>();
            }
        }

        public IList<UpdateWithState> GetAvailableUpdatesWithState()
        {
            try
            {
                var updates = UpdateController.GetAvailableUpdates();
#pragma warning disable CS0618 // Type or member is obsolete
				var list =new List<UpdateWithState>();
#pragma warning restore CS0618 // Type or member is obsolete
				// States are fetched once and matched to each update by UpdateId.
				var states = GetInstallationStates();
                foreach (var availableUpdate in updates)
                {
                    var installationState = states.FirstOrDefault(state => state.Update.UpdateId == availableUpdate.UpdateId);
                    // Any exception while the list is being built discards the partial list, and
                    // an empty one is returned.
                    list.Add(new UpdateWithState(installationState.Status, availableUpdate));
                }
                return list;
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);                
                return new List<UpdateWithState>();
            }
        }

        public IList<Update> GetAvailableUpdatesToInstall()
        {
            try
            {
                IList<Update> list = new List<Update>();
                var allAvailableUpdates = GetAvailableUpdates().ToList();
                foreach (var availableUpdate in allAvailableUpdates)
                {
                    InstallationState installationState = InformationManager.GetInstallationState(availableUpdate);
                    // Skipped and UnprocessableUpdateDetected updates are left out; every other
                    // state counts as installable.
                    if (installationState.Status == UpdateState.Skipped || installationState.Status == UpdateState.UnprocessableUpdateDetected)
                    {
                        continue;
                    }

                    list.Add(availableUpdate);
                }
                return list;
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new List<Update>();
            }
        }

        public IList<PotentialUpdate> GetPotentialUpdates()
        {
            try
            {
                var list = Valvavel.InstallationService.Common.PotentialUpdateController.GetAvailablePotentialUpdates().ToList();
                return list.ConvertAll(x => (PotentialUpdate)x);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new List<PotentialUpdate>();
            }
        }

        public Version GetInstalledVersion(string productId)
        {
            try
            {
                return InformationManager.GetInstalledVersion(productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                // new Version() is 0.0, which is no greater than any other Version, so callers
                // comparing versions see a failed lookup as nothing installed.
                return new Version();
            }
        }

        public Version GetInstalledVersion(Guid setupCode)
        {
            try
            {
                return InformationManager.GetInstalledVersion(setupCode);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new Version();
            }
        }

        public Version GetInstalledVersionWixBundle(Guid bundleGuid)
        {
            try
            {
                return InformationManager.GetInstalledVersionWixBundle(bundleGuid);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new Version();
            }
        }

        public bool IsInstallationRunning()
        {
            try
            {
                // Reads the flag the queue consumer raises and lowers around each installation.
                return InstallationManager.IsInstallationRunning;
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public bool IsUpdateAvailable(string productId)
        {
            try
            {
                var updates = UpdateController.GetAvailableUpdates();
                // ProductId is matched with ==, an ordinal, case-sensitive comparison.
                return updates.Any(update => update.ProductId == productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public InstallationState GetInstallationState(String productId)
        {
            try
            {
                return InformationManager.GetInstallationState(productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                // On failure a freshly constructed InstallationState is returned instead of an
                // exception.
                return new InstallationState();
            }
        }

        public InstallationState GetInstallationState(Guid updateId)
        {
            try
            {
                return InformationManager.GetInstallationState(updateId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new InstallationState();
            }
        }
        
        public IList<InstallationState> GetInstallationStates()
        {
            try
            {
                return InformationManager.GetInstallationStates();
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new List<InstallationState>();
            }
        }

        public bool HasUpdateGuarantee(string productId)
        {
            try
            {
                return InformationManager.HasUpdateGuarantee(productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public bool HasUpdateGuarantee(Guid setupCode)
        {
            try
            {
                // Unlike the string overload, this one goes through InformationManager.Instance.
                return InformationManager.Instance.HasUpdateGuarantee(setupCode);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public bool UpdateGuaranteeModel(string productId)
        {
            try
            {
                return InformationManager.UpdateGuaranteeModel(productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public bool UpdateGuaranteeModel(Guid setupCode)
        {
            try
            {
                return InformationManager.Instance.UpdateGuaranteeModel(setupCode);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return false;
            }
        }

        public DateTime? GetEndOfUpdateGuarantee(string productId)
        {
            try
            {
                return InformationManager.GetEndOfUpdateGuarantee(productId);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                // A null end date is returned on failure as well.
                return null;
            }
        }

        public DateTime? GetEndOfUpdateGuarantee(Guid setupCode)
        {
            try
            {
                return InformationManager.GetEndOfUpdateGuarantee(setupCode);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return null;
            }
        }

        public IList<HistoryItem> GetInstallationHistory(string productId, HistoryAmount amount)
        {
            try
            {
                return InformationManager.GetInstallationHistory(productId, amount);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                // An empty history is returned on failure, the same shape as no history at all.
                return new List<HistoryItem>();
            }
        }

        public IList<HistoryItem> GetInstallationHistory(string productId, Version startVersion)
        {
            try
            {
                return InformationManager.Instance.GetInstallationHistory(productId, startVersion);
            }
            catch (Exception e)
            {
                Logger.Error(e, LogAttribute);
                return new List<HistoryItem>();
            }
        }

        #endregion
    }
}
