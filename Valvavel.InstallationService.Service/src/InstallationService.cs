/*
 * Installs one downloaded update at a time through a lazily created singleton. InstallUpdate
 * checks the failure count and the path parts, copies the package into a fresh temp folder, checks
 * its signature, and waits for other installations to finish. It then hands the package to Windows
 * Installer (as an MSI product or an MSP patch) or to a bundle runner. During an MSI run,
 * UIRecordHandler turns installer messages into progress ticks and collects error text; it may
 * also set a flag that makes InstallMsx call the install handler once more. Progress and results
 * go to every subscribed WCF callback through two static senders, which also drop unreachable
 * subscribers and write history items. The single instance keeps per-install state in fields that
 * InstallUpdate resets, so two installs running at once would mix that state.
 */
namespace Valvavel.InstallationService.Service
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using Valvavel.InstallationService.ClientServiceInterface;
    using Valvavel.InstallationService.Common;
    using Valvavel.InstallationService.Common.BundleInstaller;
    using NLog;
    using Security.WinTrust;
    using Microsoft.Deployment.WindowsInstaller;
    using ActionResult = Valvavel.InstallationService.Common.ActionResult;

    /// <summary>
    /// Installer der einzelnen Updates
    /// </summary>
    internal class InstallationService
    {
        /// <summary>
        /// InstallUpdate puts this reboot property in front of the update's own parameters on every
        /// MSI and MSP command line, so Windows Installer is told not to restart the machine. A
        /// needed restart is reported to the client as RebootRequiered instead.
        /// </summary>
        private const string DefaultRebootBehaviour = "REBOOT=REALLYSUPRESS";
        /// <summary>
        /// Minimum number of milliseconds between two throttled progress sends in
        /// SendProgressToClient. Start ticks (0/100), finish ticks (100/100) and forced sends are
        /// not held back by it.
        /// </summary>
        private const int ProgressIntervall = 500;

        /// <summary>
        /// Message kinds that SetExternalUI routes to UIRecordHandler. Progress and ActionStart
        /// drive the computed progress bar, and both files-in-use kinds are included so the handler
        /// can answer them with Ignore.
        /// </summary>
        private const InstallLogModes LogAllButNoImplicitLogs = InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Info | InstallLogModes.FilesInUse
                                                                | InstallLogModes.OutOfDiskSpace | InstallLogModes.ActionStart | InstallLogModes.Progress
                                                                | InstallLogModes.Initialize | InstallLogModes.RMFilesInUse;

        /// <summary>
        /// Message categories written to the per-install log file that InstallMsx enables with
        /// EnableLog.
        /// </summary>
        private const InstallLogModes AllLogOptions = InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning | InstallLogModes.User
                                                      | InstallLogModes.Info | InstallLogModes.ResolveSource | InstallLogModes.OutOfDiskSpace
                                                      | InstallLogModes.ActionData | InstallLogModes.PropertyDump | InstallLogModes.CommonData;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        // ReSharper disable once Mvp.StaticFieldNotMarkedAsReadOnly
        private static DateTime _lastProgressSent = DateTime.Now;
        /// <summary>
        /// Both senders share these two fields only to keep the channel log line from repeating. A
        /// channel is logged only when both its session id and its state differ from the last
        /// logged ones.
        /// </summary>
        private static CommunicationState _lastSendState = CommunicationState.Closed;
        private static string _lastSendSessionId = string.Empty;

        // ReSharper disable once Mvp.StaticFieldNotMarkedAsReadOnly
        private static Lazy<InstallationService> _instance = new Lazy<InstallationService>(() => new InstallationService());
        
        /// <summary>
        /// Direction taken from the last ProgressReset message. When it is true, report ticks and
        /// ActionStart steps are subtracted from _currentProgress instead of added.
        /// </summary>
        private bool _backward;
        /// <summary>
        /// A value of -1 means no ProgressReset with a nonzero total has arrived yet. Until one
        /// does, ActionStart, ActionInfo, report and total messages leave the progress unchanged.
        /// </summary>
        private int _totalProgress = -1;
        /// <summary>
        /// Tick position sent to the client. It is moved by report messages and by _moveProgress on
        /// each ActionStart.
        /// </summary>
        private int _currentProgress;
        /// <summary>
        /// Step added or subtracted on each ActionStart message; HandleActionInfo sets it.
        /// </summary>
        private int _moveProgress;
        /// <summary>
        /// Text of the most recent ActionStart message. It is sent as the Action with later
        /// progress updates.
        /// </summary>
        private string _lastAction = string.Empty;
        /// <summary>
        /// Collects the text of error, fatal-exit, disk-space and files-in-use messages during one
        /// install. InstallMsx appends it to the InstallerException message when an install fails.
        /// </summary>
        private string _additionalErrorMsg = string.Empty;

        // ReSharper disable once MemberCanBePrivate.Local
        private Update _update;

        // ReSharper disable once MemberCanBePrivate.Local
        private ActionResult _actionResult;

        /// <summary>
        /// UIRecordHandler sets this when an Error message contains a trigger string. InstallMsx
        /// reads it after a failed handler call to decide on one repeat call.
        /// </summary>
        private bool _retryPatch = false;

        // Liste aller Fehlermeldungen, die im nächsten Durchlauf mit invertierter Direktive (siehe InstallMsx) zu einem Retry führen
        private readonly List<string> _retryPatchTriggerList = new List<string>() { "LxSysInfo.exe", "LxDNTDev100.exe", "Installer besitzt keine ausreichenden Berechtigungen" };

        /// <summary>
        /// The constructor is private, so the only instance is the one the Lazy field creates on
        /// first access to Instance.
        /// </summary>
        private InstallationService()
        {
        }

        /// <summary>
        /// One signature serves both the MSI and the MSP handler. Only the patch handler uses guid,
        /// as the product code the patch is applied to.
        /// </summary>
        private delegate void InstallHandler(string packagePath, string guid, string commandLine);

        /// <summary>
        /// Gets Instance.
        /// </summary>
        internal static InstallationService Instance => _instance.Value;

        /// <summary>
        /// Installiert angegebenes Update
        /// </summary>
        /// <param name="update">
        /// das zu installierende Update
        /// </param>
        internal void InstallUpdate(IUpdate update)
        {
            // The repository decides whether this update may be tried again after earlier
            // failures. If it refuses, no install is attempted and the client gets Unnecessary
            // with no error.
            if (FailingUpdatesRepository.CanInstallUpdate(update))
            {
                PathHelper.NetsetupLogger.Info($"Installing update '{update.SetupCode}' started");

                // The cast requires the concrete Update type. Any other IUpdate implementation
                // throws InvalidCastException here.
                this._update = (Update)update;
                // These fields carry state from the previous install, so they are cleared before
                // any installer message can arrive.
                this._actionResult = ActionResult.Ok;
                this._lastAction = string.Empty;
                this._additionalErrorMsg = string.Empty;
                this._retryPatch = false;

                // This send is not forced, but 0/100 ticks always pass the throttle in
                // SendProgressToClient.
                SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = update, Action = "Installation gestartet." });

                // Path.Combine drops everything before a rooted argument, so a rooted company name
                // or file name would move the install outside the updates folder. The method then
                // returns without sending any result to the client.
                if (this.HasRoot(new[] { this._update.CompanyName, update.File })) 
                {
                    PathHelper.NetsetupLogger.Warn("Got part of path string with root in it. Aborting install");
                    return;
                }

                // Expected package location: updates folder / update id / file name.
                var fullPath = Path.Combine(PathHelper.UpdatesFolder(this._update.CompanyName, this._update.IsClientServerProduct), update.UpdateId.ToString(),update.File);
                var installationError = string.Empty;

                // The file check runs first. The patch-base check is reached only when the file
                // exists and the update is an MSP patch.
                if (!File.Exists(fullPath))
                {
                    installationError = this._update.Name + " kann nicht installiert werden. Die Datei wurde nicht gefunden: " + fullPath;
                }
                else if (update.SetupType == SetupType.MspPatch && !IsMspPatchbaseInstalled(update))
                {
                    installationError = this._update.Name + " kann nicht installiert werden. Das Produkt ist nicht installiert.";
                }

                // Both failures are handled the same way: log, reset the client's progress to 0,
                // send Failed, and count the failure in the repository.
                if (!string.IsNullOrEmpty(installationError))
                {
                    var ex = new Exception(installationError);

                    Logger.Error(ex);
                    SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = this._update }, true);
                    SendResultToClient(new InstallationCompleteEventArgs { Error = ex, Result = ActionResult.Failed, Update = this._update });

                    FailingUpdatesRepository.AddFailingUpdate(this._update);

                    return;
                }

                //  Neuen Ordner im Temp Verzeichnis erstellen
                try
                {
                    // A new GUID-named folder gives each install its own copy. If copying fails,
                    // only a warning is logged and fullPath keeps pointing to the original
                    // location, so the install continues from there.
                    var destinationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), update.File);
                    PathHelper.NetsetupLogger.Info($"Copying files to local folder: '{fullPath}' -> '{destinationPath}'");
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                    File.Copy(fullPath, destinationPath, true);
                    fullPath = destinationPath;
                }
                catch (Exception ex)
                {
                    PathHelper.NetsetupLogger.Warn($"Copying files failed: {ex.Message}");
                }

                // Forced, so this step reaches the client even within 500 ms of the start message.
                SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 1, TotalTicks = 100, Update = update, Action = "Installation wird vorbereitet." }, true);

                // Integer division truncates. For example, 5,500,000 bytes logs as 5 mb, and a
                // file under 1 MiB logs as 0.
                var fileSizeInMb = new FileInfo(fullPath).Length / 1024 / 1024;

                PathHelper.NetsetupLogger.Info($"File size: {fileSizeInMb} mb ");

                // A failed check is repeated once; the install is aborted only when both checks
                // fail.
                if (!VerifySignature(fullPath))
                {
                    PathHelper.NetsetupLogger.Warn("1st signature verification failed");
                    
                    if (!VerifySignature(fullPath))
                    {
                        PathHelper.NetsetupLogger.Error($"2nd signature verification failed. Aborting installation of update '{update.SetupCode}'");
                        var ex = new Exception(this._update.Name + " kann nicht installiert werden. Signatur ungültig. Bitte Datei löschen und neu herunterladen.");
                        
                        Logger.Error(ex);
                        SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = this._update }, true);
                        SendResultToClient(new InstallationCompleteEventArgs { Error = ex, Result = ActionResult.Failed, Update = this._update });

                        FailingUpdatesRepository.AddFailingUpdate(this._update);

                        // The file at fullPath is removed so it cannot be installed again. If
                        // deleting fails, a warning is logged and the failure result has already
                        // been sent.
                        try
                        {
                            File.Delete(fullPath);
                        }
                        catch
                        {
                            Logger.Warn("Deleting file of failed update failed");
                        }

                        return;
                    }
                }

                SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 2, TotalTicks = 100, Update = update, Action = "Installation wird vorbereitet." }, true);

                PathHelper.NetsetupLogger.Info($"Update {update.Name} {update.SetupCode} can be installed");

                // Auf parallel laufende Installationen bis zu 30 Minuten lang warten
                for (int i = 0; i < 1800; i++)
                {
                    // Up to 1800 checks one second apart. Bundles also wait for running burn
                    // installations. When the loop runs out without a break, the install goes
                    // ahead anyway.
                    if (!MsiHelper.IsAnyMsiInstallationRunning() && (update.SetupType != SetupType.Bundle || !MsiHelper.IsAnyTallatixBurnInstallationRunning()))
                    {
                        break;
                    }

                    // Forced, so the client gets a waiting message every second.
                    SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = update, Action = "Es wird bereits eine andere Installation ausgeführt. Warten auf Installation." }, true);

                    Thread.Sleep(1000);
                }

                // Instance._update is the same object as this._update because the class is a
                // singleton. This entry has no result and marks the start; SendResultToClient adds
                // a second entry with the outcome.
                var historyItem = new HistoryItem { Time = DateTime.Now, Update = Instance._update };

                InstallationManager.Instance.AddHistoryItem(historyItem);

                // Paired with FixSystemAppDataUndo after the switch, so the change covers only the
                // installer run.
                PathHelper.FixSystemAppData();

                var checkPackage = new FileInfo(fullPath);
                // The log name is the package name without its extension, plus a minute-resolution
                // timestamp. For example, App.msi gives App_<yyyyMMdd_HHmm>.log.
                var logFileName = checkPackage.Name.Replace(checkPackage.Extension, string.Empty) + "_" + GetDateTimeString() + ".log";
                // The timestamp format has no colons, so this only changes package names that
                // contain one.
                logFileName = logFileName.Replace(":", ".");
                var logFileFullPath = Path.Combine(PathHelper.LocalMsiLogFolder, Environment.MachineName + "_" + logFileName); // Upload macht einen Scriptlauf, der Computername muss im Dateinamen mit drin sein

                Directory.CreateDirectory(PathHelper.LocalMsiLogFolder);

                PathHelper.NetsetupLogger.Info($"Save installer log to: {logFileFullPath}");

                // A SetupType other than these three installs nothing, and no result is sent to
                // the client.
                switch (update.SetupType)
                {
                    case SetupType.Msi:
                        // For a product install the guid argument is ignored; the reboot property
                        // is placed before the update's own parameters.
                        this.InstallMsx(update, fullPath, logFileFullPath, (packagePath, guid, commandLine) => Installer.InstallProduct(packagePath, $"{DefaultRebootBehaviour} {commandLine}"));
                        break;
                    case SetupType.MspPatch:
                        // The patch is applied to the single product instance whose code
                        // InstallMsx passes in as guid.
                        this.InstallMsx(update, fullPath, logFileFullPath, (packagePath, guid, commandLine) => Installer.ApplyPatch(packagePath, guid, InstallType.SingleInstance, $"{DefaultRebootBehaviour} {commandLine}"));
                        break;
                    case SetupType.Bundle:
                        this.InstallBundle(update, fullPath, logFileFullPath);
                        break;
                }
                
                // Runs after every branch of the switch, because InstallMsx and most of
                // InstallBundle catch their own exceptions.
                PathHelper.FixSystemAppDataUndo();

                try
                {
                    // Removes the temp copy, or the file at fullPath when copying failed. A
                    // failure here is only logged.
                    File.Delete(fullPath);
                }
                catch
                {
                    Logger.Warn("Cleanup of tempfolder failed");
                }
            }
            else
            {
                // The log text states the limit; the repository's CanInstallUpdate applies the
                // actual rule.
                PathHelper.NetsetupLogger.Warn($"Not installing update '{update.SetupCode}' since installation failed more than 3 times");

                SendResultToClient(new InstallationCompleteEventArgs { Error = null, Result = ActionResult.Unnecessary, Update = update });
            }
        }

        /// <summary>
        /// Check if a path has a root defined
        /// </summary>
        /// <param name="paths">Paths to check</param>
        /// <returns><see langword="true"/> if one of the paths contains a root, <see langword="false"/> otherwise</returns>
        private bool HasRoot(params string[] paths)
        {
            // Returns true at the first rooted entry; only that entry is logged.
            foreach (var path in paths)
            {
                if (Path.IsPathRooted(path))
                {
                    Logger.Info($"Path has root: '{path}'");
                    return true;
                }
            }

            return false;
        }

        // einen Bundle-Installer starten
        private void InstallBundle(IUpdate update, string fullPath, string logFileFullPath)
        {
            // The same repository check as in InstallUpdate. If it refuses here, only a warning is
            // logged and no result reaches the client.
            if (FailingUpdatesRepository.CanInstallUpdate(update))
            {
                PathHelper.NetsetupLogger.Info($"InstallationService install bundle {update.SetupCode} {update.InstallParameter}");

                var runner = new BundleRunner(fullPath);
                // The runner's percentage events are forwarded as ticks out of 100 through
                // bundle_Progress.
                runner.Progress += this.bundle_Progress;

                try
                {
                    // The runner gets a quoted log path followed by the update's parameters and
                    // returns the bundle's exit code.
                    int result = runner.Run($"/log \"{logFileFullPath}\" {update.InstallParameter}");
                    switch (result)
                    {
                        // Success
                        case 0:
                            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 100, TotalTicks = 100, Update = update });
                            SendResultToClient(new InstallationCompleteEventArgs { Error = null, Result = ActionResult.Ok, Update = update });
                            break;

                        // Reboot needed
                        case 3010:
                            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 100, TotalTicks = 100, Update = update });
                            SendResultToClient(new InstallationCompleteEventArgs { Error = null, Result = ActionResult.RebootRequiered, Update = update });
                            break;

                        default:
                            // Any other exit code is thrown with its decimal text as the message,
                            // so the catch below can parse it back into Exitcode. For example,
                            // exit code 42 gives the message "42" and Exitcode 42.
                            throw new InstallerException(result.ToString(CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = update });
                    // The client gets a generic German failure text; the original exception is
                    // only logged.
                    var err = new InstallationCompleteEventArgs { Error = new Exception("Installation von " + this._update.Name + " gescheitert."), Result = ActionResult.Failed, Update = update };
                    Logger.Debug($"e.Message: {e.Message}");
                    // Exceptions that do not come from an exit code, such as a failure inside the
                    // runner, have non-numeric messages and leave Exitcode unset.
                    if (int.TryParse(e.Message, out var exitcode))
                    {
                        Logger.Debug($"Parsed e.Message to exitcode: {exitcode}");
                        err.Exitcode = exitcode;
                    }

                    SendResultToClient(err);
                    // Unlike the success codes, every failure path here adds to the repository's
                    // failure count.
                    FailingUpdatesRepository.AddFailingUpdate(update);
                }
            }
            else
            {
                PathHelper.NetsetupLogger.Warn($"Not installing bundle '{update.SetupCode}' since installation failed more than 3 times");
            }
        }

        // Upadete den Progress des Bundle Installers bzw. wann der Update beendet wird
        private void bundle_Progress(object sender, BundleProgressEventArgs e)
        {
            // Bundle progress is already a percentage, so TotalTicks is fixed at 100. The send is
            // throttled like all others.
            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = e.Progress, TotalTicks = 100, Update = this._update });
        }

        /// <summary>
        /// Installiert angegebenes Update
        /// </summary>
        /// <param name="update">
        /// das zu installierende Update
        /// </param>
        /// <param name="fullPath">
        /// Pfad zum Update
        /// </param>
        /// <param name="logFileFullPath"></param>
        /// <param name="installhandler">The installhandler.</param>
        private void InstallMsx(IUpdate update, string fullPath, string logFileFullPath, InstallHandler installhandler)
        {
            // Everything after this log line runs inside a catch-all, so InstallMsx never throws
            // to InstallUpdate.
            PathHelper.NetsetupLogger.Info($"InstallationService install {update.SetupCode} {update.InstallParameter} {fullPath}");
            try
            {
                // The internal UI is switched to silent with source resolution only. The previous
                // mode is restored in the finally block.
                IntPtr disableUi = IntPtr.Zero;
                var oldMode = Installer.SetInternalUI(InstallUIOptions.Silent | InstallUIOptions.SourceResolutionOnly, ref disableUi);
                ExternalUIRecordHandler oldehandler = null;

                try
                {
                    try
                    {
                        // From here on, UIRecordHandler receives every message kind in
                        // LogAllButNoImplicitLogs for the running install.
                        oldehandler = Installer.SetExternalUI(this.UIRecordHandler, LogAllButNoImplicitLogs);

                        // Setup logging
                        Installer.EnableLog(AllLogOptions, logFileFullPath, true, false);
                        try
                        {
                            try
                            {
                                // The product code is converted to its string form for the patch
                                // handler; the product handler ignores it.
                                installhandler(fullPath, MsiHelper.GuidToString(update.GetMsiProductCode()), update.InstallParameter);
                            }
                            catch (InstallerException)
                            {
                                // _retryPatch was set by UIRecordHandler during the failed call.
                                // The handler is called only once more, and if that call also
                                // fails, its InstallerException goes to the catch below.
                                if (this._retryPatch)
                                {
                                    installhandler(fullPath, MsiHelper.GuidToString(update.GetMsiProductCode()), update.InstallParameter);
                                }
                                else
                                {
                                    throw;
                                }
                            }

                            // Set installation as 'Reboot required' when 'Installer.RebootRequired'
                            if (Installer.RebootRequired)
                            {
                                PathHelper.NetsetupLogger.Info("SERVICE: Installer.RebootRequired");
                                this._actionResult = ActionResult.RebootRequiered;
                            }

                            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 100, TotalTicks = 100, Update = this._update });
                            // Sends Ok or RebootRequiered, whichever _actionResult holds after the
                            // messages and the check above.
                            SendResultToClient(new InstallationCompleteEventArgs { Error = null, Result = this._actionResult, Update = this._update });
                        }
                        catch (InstallerException dnie)
                        {
                            // The error record and the collected message text are logged, then
                            // wrapped in an InstallationServiceException so the general catch
                            // below reports it.
                            var record = dnie.GetErrorRecord();
                            var errmessage = dnie.Message;
                            if (!string.IsNullOrEmpty(this._additionalErrorMsg))
                            {
                                errmessage += Environment.NewLine + this._additionalErrorMsg;
                            }

                            PathHelper.NetsetupLogger.Info($"SERVICE: Installation failed. ErrorCode: {dnie.ErrorCode} Message: {errmessage} ErrorRecord: {record}");
                            throw new InstallationServiceException($"Installationsfehler. ErrorCode: {dnie.ErrorCode} Fehlermeldung: {errmessage}");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception, including the wrapper from above, ends as Failed. The
                        // client sees only the message text.
                        this._actionResult = ActionResult.Failed;
                        Logger.Error(e);
                        SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = 0, TotalTicks = 100, Update = this._update });
                        SendResultToClient(new InstallationCompleteEventArgs { Error = new Exception(e.Message), Result = this._actionResult, Update = this._update });
                    }
                }
                finally
                {
                    // The previous external handler is put back only when SetExternalUI returned
                    // one.
                    if (oldehandler != null)
                    {
                        Installer.SetExternalUI(oldehandler, InstallLogModes.None);
                    }

                    // The internal UI mode is restored on every path, using the value returned at
                    // the start.
                    Installer.SetInternalUI(oldMode, ref disableUi);
                }
            }
            catch (Exception e)
            {
                // Reached only by exceptions from the UI setup or restore calls. They are logged,
                // and no result is sent to the client.
                Logger.Error(e);
            }
        }

        // Sendet das Event zum derzeitigen Updateprogress an den Client bzw. an die angeschlossenen Clients
        private static void SendProgressToClient(InstallationProgressEventArgs progress, bool forceSend = false)
        {
            // Possible optimisation: currentTicks and totalTicks not send in the same format (0-100 versus the real ticks)
            var sendProgress = Math.Abs((_lastProgressSent - DateTime.Now).TotalMilliseconds) > ProgressIntervall
                               || (progress.CurrentTicks == 100 && progress.TotalTicks == 100)
                               || (progress.CurrentTicks == 0 && progress.TotalTicks == 100);

            // A send happens when more than 500 ms have passed since the last one, when ticks are
            // 0/100 or 100/100, or when forced. For example, 40/100 at 300 ms after a send is
            // dropped, and the same report at 600 ms is sent. Math.Abs also lets a send through
            // when the clock has gone backwards.
            if (sendProgress || forceSend)
            {

                // The timestamp is shared by every caller, so any real send restarts the 500 ms
                // window for all of them.
                _lastProgressSent = DateTime.Now;

                // The list is copied first because failing callbacks are removed from Subscribers
                // inside the loop.
                new List<IClientServiceCallback>(ClientService.Subscribers).ForEach(
                callback =>
                 {
                     var channel = callback as IClientChannel;
                     if (channel != null && channel.SessionId != _lastSendSessionId && channel.State != _lastSendState)
                     {
                         _lastSendSessionId = channel.SessionId;
                         _lastSendState = channel.State;

                         PathHelper.NetsetupLogger.Info($"LocalAdress '{channel.LocalAddress}', SessionId '{channel.SessionId}' State {channel.State}");
                     }

                     // Only opened channels get the message. Callbacks in any other state are
                     // dropped from Subscribers without being sent anything.
                     var state = ((ICommunicationObject)callback).State;
                     if (state == CommunicationState.Opened)
                     {
                         var action = progress.Action ?? string.Empty;
                         // An action text with no inner space after trimming is sent as empty. For
                         // example, "InstallFiles" becomes empty, while "Installation gestartet."
                         // is kept.
                         if (!action.Trim(' ').Contains(" "))
                         {
                             action = string.Empty;
                         }

                         try
                         {
                             callback.SendInstallationProgress(new InstallationProgress { Action = action, CurrentTicks = progress.CurrentTicks, TotalTicks = progress.TotalTicks, Update = (Update)progress.Update });
                         }
                         catch (Exception)
                         {
                             PathHelper.NetsetupLogger.Info("The client is not reachable most probably because not properly closed. The client subscription will be removed. The client can resubscribe again if it is needed.");
                             // A failed send removes the subscriber, so that client gets nothing
                             // more until it subscribes again.
                             ClientService.Subscribers.Remove(callback);
                         }
                     }
                     else
                     {
                         PathHelper.NetsetupLogger.Info($"Remove callback because channnel state = {state}");
                         ClientService.Subscribers.Remove(callback);
                     }

                 });
            }
        }

        // Sendet aktuelles Updateresult an den Client bzw. an die angeschlossenen Clients
        internal static void SendResultToClient(InstallationCompleteEventArgs result)
        {
            // result.Update must not be null; its Name is read here and in the history item.
            PathHelper.NetsetupLogger.Info($"Sending installation result to client. Update: '{result.Update.Name}', Result: '{result.Result}'" + (result.Error != null ? $"Error: {result.Error}" : ""));

            // This history entry holds the outcome and the error message, or an empty string when
            // there is no error.
            var historyItem = new HistoryItem { Time = DateTime.Now, InstallationResult = result.Result, ErrorMessage = result.Error != null ? result.Error.Message : string.Empty, Update = (Update)result.Update };

            InstallationManager.Instance.AddHistoryItem(historyItem);

            // This is only a warning. With no subscribers the loop below sends nothing.
            if (ClientService.Subscribers?.Count == 0)
            {
                PathHelper.NetsetupLogger.Warn("No subsribers to send result to");
            }

            // Same copy-and-prune pattern as SendProgressToClient, but with no throttle, and
            // Exitcode is passed on.
            new List<IClientServiceCallback>(ClientService.Subscribers).ForEach(
                callback =>
                    {
                        var channel = callback as IClientChannel;
                        if (channel != null && channel.SessionId != _lastSendSessionId && channel.State != _lastSendState)
                        {
                            _lastSendSessionId = channel.SessionId;
                            _lastSendState = channel.State;

                            PathHelper.NetsetupLogger.Info($"SendResultToSubscribers LocalAdress '{channel.LocalAddress}', SessionId '{channel.SessionId}', State '{channel.State}'");
                        }

                        var state = ((ICommunicationObject)callback).State;
                        if (state == CommunicationState.Opened)
                        {
                            try
                            {
                                callback.SendInstallationResult(new InstallationResult { Error = result.Error, Result = result.Result, Update = (Update)result.Update, Exitcode = result.Exitcode });
                            }
                            catch (Exception)
                            {
                                PathHelper.NetsetupLogger.Info("The client is not reachable most probably because not properly closed. The client subscription will be removed. The client can resubscribe again if it is needed.");
                                ClientService.Subscribers.Remove(callback);
                            }
                        }
                        else
                        {
                            PathHelper.NetsetupLogger.Warn($"Remove callback because channnel state = '{state}'");
                            ClientService.Subscribers.Remove(callback);
                        }
                    });
        }

        /// <summary>
        /// Behandlung der Installationsnachrichten
        /// Benötigt um Fortschritt der Installation an
        /// den Client weitergeben
        /// </summary>
        /// <param name="messagetype">Typ der Nachricht</param>
        /// <param name="messagerecord">Informationssatz der Nachricht</param>
        /// <param name="buttons">Welche Knöpfe anzeigen</param>
        /// <param name="icon">Welches Icon anzeigen</param>
        /// <param name="defaultbutton">Welche Knopf ist der Standardknopf</param>
        /// <returns>Liefert MessageResult.Ignore bei Dateien in Benutzung, sonst MessageResult.None</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Reviewed. Suppression is OK here.")]
        private MessageResult UIRecordHandler(InstallMessage messagetype, Record messagerecord, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultbutton)
        {
            // Every exception is caught and logged so none reaches Windows Installer. Returning
            // None leaves the message to the installer's default handling.
            try
            {
                // Nothing to do if no info
                if (messagerecord != null)
                {
                    switch (messagetype)
                    {
                        case InstallMessage.ActionStart:
                            // An ActionStart message moves the bar by _moveProgress, but only
                            // after a reset has set the total.
                            if (_totalProgress != -1)
                            {
                                //  ActionStarts wird jedes mal gesendet, wenn die Standardaktionen (InstallFiles, RegisterUser, RegisterProduct...) den Installer erreichen,
                                //  ab diesem Zeitpunkt beginnt der Fortschrittsbalken zu wandern
                                _currentProgress = _backward ? _currentProgress - _moveProgress : _currentProgress + _moveProgress;

                                // Uses the action description in field 2 when the record has one,
                                // otherwise the action name in field 1.
                                _lastAction = messagerecord.GetString(messagerecord.FieldCount >= 2 ? 2 : 1);
                                SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = _currentProgress, TotalTicks = _totalProgress, Update = this._update, Action = this._lastAction });
                            }

                            break;
                        case InstallMessage.Info:
                        case InstallMessage.Initialize:
                            // Sends at least 5 ticks so the client sees movement before real
                            // progress arrives. For example, a current value of 0 is sent as 5.
                            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = Math.Max(5, _currentProgress), TotalTicks = _totalProgress, Update = this._update, Action = this._lastAction });
                            break;
                        case InstallMessage.FatalExit:
                            PathHelper.NetsetupLogger.Info("SERVICE: FatalExit. Message: " + messagerecord);
                            // Fatal-exit text is collected for the error message that InstallMsx
                            // builds on failure.
                            this._additionalErrorMsg += messagerecord + Environment.NewLine;

                            break;
                        case InstallMessage.Error:
                            PathHelper.NetsetupLogger.Info("SERVICE: Received Error. Message: " + messagerecord);
                            this._additionalErrorMsg += messagerecord + Environment.NewLine;
                            // Recomputed on every Error message, so the last one decides. Each
                            // trigger string is searched case-insensitively as a substring of the
                            // whole record text.
                            this._retryPatch = _retryPatchTriggerList.Any(item => !string.IsNullOrEmpty(messagerecord.ToString()) && messagerecord.ToString().IndexOf(item, StringComparison.OrdinalIgnoreCase) >= 0);

                            break;

                        case InstallMessage.OutOfDiskSpace:
                            PathHelper.NetsetupLogger.Info("SERVICE: OutOfDiskSpace. Message: " + messagerecord);
                            this._additionalErrorMsg += messagerecord + Environment.NewLine;
                            break;
                        case InstallMessage.FilesInUse:
                        case InstallMessage.RMFilesInUse:
                            // Files in use mark the install as needing a reboot. Fields 0, 2, 4
                            // and so on are logged and collected, and returning Ignore lets the
                            // installation continue without waiting for the files.
                            this._actionResult = ActionResult.RebootRequiered;
                            for (int i = 0; i < messagerecord.FieldCount; i += 2)
                            {
                                var message = messagerecord.GetString(i);
                                if (!string.IsNullOrEmpty(message))
                                {
                                    PathHelper.NetsetupLogger.Info($"SERVICE: FilesInUse. Message: {message}");
                                    this._additionalErrorMsg += message + Environment.NewLine;
                                }
                            }

                            return MessageResult.Ignore;
                        case InstallMessage.Progress:
                            // Progressbar zu Beginn zurücksetzen
                            if (messagerecord.FieldCount == 0)
                            {
                                return MessageResult.None;
                            }

                            // Field 1 selects the subtype. Subtypes 1 to 3 take effect only after
                            // a reset has set _totalProgress.
                            switch (messagerecord.GetInteger(1))
                            {
                                // ProgressReset
                                case 0:
                                    // 0: ProgressBar auf ZERO setzen
                                    this.ResetProgressBar(messagerecord);
                                    break;

                                // ActionInfo
                                case 1:
                                    if (_totalProgress != -1)
                                    {
                                        this.HandleActionInfo(messagerecord);
                                    }

                                    break;
                                // 2: ProgressReport
                                case 2:
                                    if (_totalProgress != -1)
                                    {
                                        // Moves by field 2 in the current direction. For example,
                                        // current 100 with field 2 = 25 gives 125 going forward
                                        // and 75 going backward.
                                        _currentProgress = _backward ? _currentProgress - messagerecord.GetInteger(2) : _currentProgress + messagerecord.GetInteger(2);
                                        SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = _currentProgress, TotalTicks = _totalProgress, Update = this._update, Action = this._lastAction });
                                    }

                                    break;
                                // ProgressTotal
                                case 3:
                                    if (_totalProgress != -1)
                                    {
                                        // Extends the total by field 2 without touching the
                                        // current position.
                                        _totalProgress += messagerecord.GetInteger(2);
                                    }

                                    break;
                            }

                            break;
                    }
                }
            }
            catch (Exception e)
            {
                PathHelper.NetsetupLogger.Warn(e);
            }

            return MessageResult.None;
        }

        // Setzt {TotalProgress, CurrentProgress} zurück
        private void ResetProgressBar(Record fields)
        {
            // A zero total is ignored, so _totalProgress keeps its earlier value, including the -1
            // that blocks other progress messages.
            if (fields.GetInteger(2) == 0)
            {
                return;
            }

            // Field 2 is the new total, and field 3 = 1 means backward. For example, total 1000
            // with field 3 = 1 starts at 1000 and counts down, while field 3 = 0 starts at 0.
            _totalProgress = fields.GetInteger(2);
            _backward = fields.GetInteger(3) == 1;
            _currentProgress = fields.GetInteger(3) == 0 ? 0 : _totalProgress;

            // Forced, so every reset reaches the client even within the 500 ms window.
            SendProgressToClient(new InstallationProgressEventArgs { CurrentTicks = _currentProgress, TotalTicks = _totalProgress, Update = this._update }, true);
        }

        // Bestimmt die Schrittlänge für Progress{report, bar} pro ActionStart
        // Wird nur zu Beginn der Standardaktion ausgeführt, die currentprogress updates werden dann über den InstallMessage.Progress Aufruf pro Standardaktion gesetzt
        private void HandleActionInfo(Record fields)
        {
            // Value = 1 -> Moves Progress from the current position when ActionStart message occurs to new position indicated by total number of ticks in Progress.
            if (fields.GetInteger(3) == 1)
            {
                // 2. Wert: Totalsteps; 3.Wert: Richtung; Windows Installer Service geht auch auf 0.xx herunter -> eher Anzahl der Darstellungssegmente
                _moveProgress = fields.GetInteger(3);
            }
        }

        /// <summary>
        /// The check passes only when the embedded signature verifies (skipped on Windows version
        /// 6.0), the signer subject contains a fixed CN, and the issuer contains one of five CA
        /// names. X509Certificate2 reads the signer certificate from the signed file.
        /// </summary>
        [System.Security.SecurityCritical]
        private static bool VerifySignature(string fullPath)
        {
            // Skip WinVerifyTrust on Windows Server 2008, only the certificate's subject and issuer are checked there
            // Winverify Signatures does not verify on Windows Server 2008 while it is valid, maybe cng.dll missing or not working for Stream based signature check
            bool skipWinVerifyTrust = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0;
            // All flags start false, so any exception, such as an unsigned file, makes the method
            // return false.
            bool signatureValid = false, subjectLannetraCN = false, issuerVeriSign = false, issuerSymantec = false, issuerComodo = false, issuerSectigo = false, issuerGlobalsign = false;

            try
            {
                var certificate2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(fullPath);
                subjectLannetraCN = certificate2.Subject.ToUpperInvariant().Contains("CN=LANNETRA-TALLATIX GMBH & CO. KG");
                issuerVeriSign = certificate2.Issuer.ToUpperInvariant().Contains("VERISIGN");
                issuerSymantec = certificate2.Issuer.ToUpperInvariant().Contains("SYMANTEC");
                issuerComodo = certificate2.Issuer.ToUpperInvariant().Contains("COMODO");
                issuerSectigo = certificate2.Issuer.ToUpperInvariant().Contains("SECTIGO");
                issuerGlobalsign = certificate2.Issuer.ToUpperInvariant().Contains("GLOBALSIGN");

                // On Windows version 6.0 only the subject and issuer checks decide the result.
                signatureValid = skipWinVerifyTrust || WinTrust.VerifyEmbeddedSignature(fullPath);
            }
            catch (Exception e)
            {
                Logger.Error(e, "verifying signature failed");
            }

            return signatureValid && subjectLannetraCN && (issuerVeriSign || issuerSymantec || issuerComodo || issuerSectigo || issuerGlobalsign);
        }

        //  Prüft, ob die zugrunde liegende Version des MSP-Patches installiert wurde
        private static bool IsMspPatchbaseInstalled(IUpdate update)
        {
            // Only the major versions are compared. For example, installed 5.2 with a patch for
            // 5.7 counts as installed, while installed 4.9 does not.
            var installedVersion = MsiHelper.GetInstalledVersion(update.GetMsiProductCode());

            return installedVersion.Major == update.Version.Major;
        }

        // Zeitstempel für den Namen der Logdatei
        private static string GetDateTimeString()
        {
            // Minute resolution in invariant culture. Two installs of the same package within one
            // minute get the same log name, and the log is opened in append mode.
            return DateTime.Now.ToString("yyyyMMdd_HHmm", CultureInfo.InvariantCulture);
        }
    }
}
