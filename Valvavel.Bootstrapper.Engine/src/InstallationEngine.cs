using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine.BurnModel;
using Valvavel.Bootstrapper.Engine.Feedback;

namespace Valvavel.Bootstrapper.Engine
{
    /// <summary>
    /// Drives Burn for the setup UI: it reads the bundle's manifests, records what Burn detects,
    /// plans and applies the chosen action and reports the outcome as InstallationSuccess,
    /// InstallationError or InstallationCanceled. Burn raises its events on its own thread, so
    /// handlers must marshal to the UI themselves.
    /// </summary>
    public class InstallationEngine : INotifyPropertyChanged
    {
        /// <summary>
        /// File name of the Burn manifest in the bootstrapper application's folder.
        /// </summary>
        public const string BurnManifestFileName = "0";

        /// <summary>
        /// ERROR_INSTALL_USEREXIT as HRESULT and as plain code: the user canceled.
        /// </summary>
        private const int UserExitHResult = unchecked((int)0x80070642);
        /// <summary>
        /// 0x80070642 is HRESULT_FROM_WIN32(1602): facility 7 (Win32), code 0x642 = 1602. Complete
        /// treats both forms as a cancel.
        /// </summary>
        private const int UserExitCode = 1602;

        /// <summary>
        /// This is static so that Log, GetVariable and SetVariable work without an instance. The
        /// last engine constructed replaces it.
        /// </summary>
        private static BootstrapperApplication _bootstrapperApplication;

        /// <summary>
        /// Ids are compared ignoring case, like the package lookup in OnExecutePackageBegin.
        /// </summary>
        private readonly Dictionary<string, PackageState> _packageStates = new Dictionary<string, PackageState>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RelatedOperation> _relatedBundles = new Dictionary<string, RelatedOperation>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds (package id, kind, value) entries from detect, plan and execute. The list is never
        /// cleared, so SendFeedback sends every action of this process.
        /// </summary>
        private readonly List<Tuple<string, string, string>> _packageFeedback = new List<Tuple<string, string, string>>();
        private readonly List<string> _changedRememberProperties = new List<string>();
        /// <summary>
        /// Lower bound for the event log entries that are exported after a failure.
        /// </summary>
        private readonly DateTime _startTime = DateTime.Now;
        private readonly RegistryExporter _registryExporter = new RegistryExporter();

        private string _initializationMessage;
        private string _extractingFilesMessage;
        private string _downloadingMessage;
        private string _getsInstalledMessage;
        private string _installModeForFeedback;
        private string _statusMessage;
        private InstallResult _installResult = InstallResult.Unknown;
        private bool _restart;
        /// <summary>
        /// Volatile because Cancel is called from the UI while Burn's handlers read the flag on
        /// Burn's thread.
        /// </summary>
        private volatile bool _canceled;
        private bool _uiDisabled;

        public event EventHandler<ExecuteCompleteEventArgs> InstallationSuccess;
        public event EventHandler<ExecuteCompleteEventArgs> InstallationError;
        public event EventHandler<ExecuteCompleteEventArgs> InstallationCanceled;
        public event EventHandler EnableUI;
        public event EventHandler DisableUI;
        public event EventHandler ShutdownRequested;

        /// <summary>
        /// Raised when Burn's detection is complete; InstallationMode and PackageStates are set then.
        /// </summary>
        public event EventHandler Detect;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the Burn manifest ("0") and BootstrapperApplicationData.xml from the folder of this
        /// assembly, where Burn puts the bootstrapper application's payloads, and follows the
        /// bootstrapper application's events. Detection starts with the application's Engine.Detect().
        /// </summary>
        public InstallationEngine(BootstrapperApplication bootstrapperApplication)
        {
            _bootstrapperApplication = bootstrapperApplication;

            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A missing or unreadable file gives an empty model, so the constructor does not fail
            // on it.
            BurnManifest = LoadXml<BurnManifest>(Path.Combine(folder, BurnManifestFileName)) ?? new BurnManifest();
            Manifest = LoadXml<Manifest>(Path.Combine(folder, Manifest.FileName)) ?? new Manifest();
            // Without a Bundle element, the display name comes from WixBundleName. It is an empty
            // string when Burn has no such variable.
            if (Manifest.Bundle == null)
            {
                Manifest.Bundle = new ManifestBundle { DisplayName = Convert.ToString(GetVariable("WixBundleName"), CultureInfo.InvariantCulture) };
            }
            Disk = new Disk(this);

            BundleTag bundleTag;
            // The tag is parsed ignoring case. An empty or unknown tag gives Standard.
            BundleTag = Enum.TryParse(Convert.ToString(GetVariable("WixBundleTag"), CultureInfo.InvariantCulture), true, out bundleTag) ? bundleTag : BundleTag.Standard;

            // This runs after _bootstrapperApplication is set. Before that, Log writes nothing and
            // GetVariable returns null.
            LogBootstrapperExeInfo();

            // Handlers are attached before the application calls Engine.Detect(), so the engine
            // must be built first or detect results are lost.
            bootstrapperApplication.DetectBegin += OnDetectBegin;
            bootstrapperApplication.DetectRelatedBundle += OnDetectRelatedBundle;
            bootstrapperApplication.DetectPackageComplete += OnDetectPackageComplete;
            bootstrapperApplication.DetectComplete += OnDetectComplete;
            bootstrapperApplication.PlanPackageBegin += OnPlanPackageBegin;
            bootstrapperApplication.PlanPackageComplete += OnPlanPackageComplete;
            bootstrapperApplication.PlanComplete += OnPlanComplete;
            bootstrapperApplication.ApplyBegin += OnApplyBegin;
            bootstrapperApplication.Elevate += OnElevate;
            // Each of these events answers Cancel once Cancel() was called, so Burn stops at the
            // next point where it asks.
            bootstrapperApplication.RegisterBegin += (sender, e) => CheckCanceled(e);
            // Cache and execute begin show a UI that OnElevate faded. By then the elevation prompt
            // is answered.
            bootstrapperApplication.CacheBegin += (sender, e) => { EnableUIIfDisabled(); CheckCanceled(e); };
            bootstrapperApplication.CacheAcquireBegin += OnCacheAcquireBegin;
            bootstrapperApplication.CacheAcquireProgress += (sender, e) => CheckCanceled(e);
            bootstrapperApplication.ExecuteBegin += (sender, e) => { EnableUIIfDisabled(); CheckCanceled(e); };
            bootstrapperApplication.ExecutePackageBegin += OnExecutePackageBegin;
            bootstrapperApplication.ExecuteProgress += (sender, e) => CheckCanceled(e);
            bootstrapperApplication.Progress += (sender, e) => CheckCanceled(e);
            bootstrapperApplication.ExecutePackageComplete += OnExecutePackageComplete;
            bootstrapperApplication.Error += OnError;
            bootstrapperApplication.ApplyComplete += OnApplyComplete;
            bootstrapperApplication.SystemShutdown += OnSystemShutdown;
        }

        #region Static access to Burn

        public static BootstrapperApplication BootstrapperApplication
        {
            get { return _bootstrapperApplication; }
        }

        /// <summary>
        /// Writes to Burn's log; without a bootstrapper application nothing is written.
        /// </summary>
        public static void Log(LogLevel level, string message)
        {
            var bootstrapperApplication = _bootstrapperApplication;
            // With no engine available, the message is dropped rather than queued.
            if (bootstrapperApplication != null && bootstrapperApplication.Engine != null)
            {
                bootstrapperApplication.Engine.Log(level, message);
            }
        }

        /// <summary>
        /// Returns the Burn variable as text, or null when Burn has no variable of that name.
        /// </summary>
        public static object GetVariable(string name)
        {
            // The field is copied to a local so the null check and the use see the same instance.
            var bootstrapperApplication = _bootstrapperApplication;
            if (bootstrapperApplication == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                // An unknown name gives null. A read that throws is logged and also gives null.
                return bootstrapperApplication.Engine.StringVariables.Contains(name) ? bootstrapperApplication.Engine.StringVariables[name] : null;
            }
            catch (Exception e)
            {
                Log(LogLevel.Verbose, "Variable '" + name + "' could not be read: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Sets a Burn variable: whole numbers as numeric, versions as version, all else as text.
        /// </summary>
        public static void SetVariable(string name, object value)
        {
            var bootstrapperApplication = _bootstrapperApplication;
            if (bootstrapperApplication == null || string.IsNullOrEmpty(name))
            {
                return;
            }
            // Only byte, short, int and long become numeric. Everything else, such as bool, uint,
            // double or enums, is stored as text; for example, true is stored as "True".
            if (value is int || value is long || value is short || value is byte)
            {
                bootstrapperApplication.Engine.NumericVariables[name] = Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            else if (value is Version)
            {
                bootstrapperApplication.Engine.VersionVariables[name] = (Version)value;
            }
            else
            {
                // A null value is passed on as a null string, not as an empty one.
                bootstrapperApplication.Engine.StringVariables[name] = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static void SetVariables(IDictionary<string, object> variables)
        {
            // A null dictionary does nothing. Each entry follows SetVariable's type rules.
            if (variables == null)
            {
                return;
            }
            foreach (var variable in variables)
            {
                SetVariable(variable.Key, variable.Value);
            }
        }

        #endregion

        #region Properties

        public BurnManifest BurnManifest { get; }

        public Manifest Manifest { get; }

        public Disk Disk { get; }

        /// <summary>
        /// The bundle's tag (WixBundleTag); Standard when the bundle has none Burn knows.
        /// </summary>
        public BundleTag BundleTag { get; }

        /// <summary>
        /// The state Burn detected for each package of the chain.
        /// </summary>
        public Dictionary<string, PackageState> PackageStates
        {
            // Returns the live dictionary. OnDetectBegin clears it and detection refills it.
            get { return _packageStates; }
        }

        /// <summary>
        /// The related bundles Burn detected, by bundle id, with what this bundle would do to them.
        /// </summary>
        public Dictionary<string, RelatedOperation> RelatedBundles
        {
            get { return _relatedBundles; }
        }

        public InstallationMode InstallationMode { get; private set; }

        public LaunchAction CurrentAction { get; private set; }

        public bool IsInstall
        {
            get { return CurrentAction == LaunchAction.Install; }
        }

        public bool IsDownloadOnly
        {
            get { return CurrentAction == LaunchAction.Layout; }
        }

        /// <summary>
        /// True from the start of an action until Burn completes applying it.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// True when the applied action asks for a restart.
        /// </summary>
        public bool Restart
        {
            get { return _restart; }
            private set
            {
                _restart = value;
                OnPropertyChanged("Restart");
            }
        }

        public string LastErrorMessage { get; private set; }

        /// <summary>
        /// The folder a download (layout) copies the bundle to.
        /// </summary>
        public string LayoutDirectory { get; set; }

        /// <summary>
        /// What the engine is doing now, from the messages the UI set.
        /// </summary>
        public string StatusMessage
        {
            get { return _statusMessage; }
            private set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// The file the last SendFeedback wrote.
        /// </summary>
        public string FeedbackFile { get; private set; }

        #endregion

        #region Actions

        public void StartInstallation()
        {
            Start(LaunchAction.Install);
        }

        public void StartUninstall()
        {
            Start(LaunchAction.Uninstall);
        }

        public void StartRepair()
        {
            Start(LaunchAction.Repair);
        }

        /// <summary>
        /// Lays the bundle out to LayoutDirectory.
        /// </summary>
        public void StartDownload()
        {
            // With no folder set, Burn lays out to whatever WixBundleLayoutDirectory it already
            // holds.
            if (!string.IsNullOrEmpty(LayoutDirectory))
            {
                SetVariable("WixBundleLayoutDirectory", LayoutDirectory);
            }
            Start(LaunchAction.Layout);
        }

        /// <summary>
        /// Installs this bundle over the older one, which Burn removes as the bundle it upgrades.
        /// </summary>
        public void StartUpdate()
        {
            Start(LaunchAction.Install);
        }

        /// <summary>
        /// Asks Burn to stop: the next answer to Burn is Cancel, and Burn rolls back.
        /// </summary>
        public void Cancel()
        {
            Log(LogLevel.Standard, "Cancel requested. Running = " + IsRunning);
            // This only sets the flag. The cancel takes effect at Burn's next event that
            // CheckCanceled answers, or at plan complete.
            _canceled = true;
        }

        private void Start(LaunchAction action)
        {
            // State is reset before Plan so this action's events never see the previous action's
            // cancel, error, result or restart. A Cancel made before Start is forgotten.
            Log(LogLevel.Standard, "Starting " + action);
            CurrentAction = action;
            LastErrorMessage = null;
            _installResult = InstallResult.Unknown;
            _canceled = false;
            Restart = false;
            IsRunning = true;
            // Plan is the first step. OnPlanComplete then starts Apply, and every path ends in
            // Complete.
            _bootstrapperApplication.Engine.Plan(action);
        }

        #endregion

        #region Messages and feedback

        public void SetInitializationMessage(string message)
        {
            _initializationMessage = message;
        }

        public void SetExtractingFilesMessage(string message)
        {
            _extractingFilesMessage = message;
        }

        public void SetDownloadingMessage(string message)
        {
            _downloadingMessage = message;
        }

        public void SetGetsInstalledMessage(string message)
        {
            _getsInstalledMessage = message;
        }

        public void SetInstallModeForFeedback(string installMode)
        {
            _installModeForFeedback = installMode;
        }

        /// <summary>
        /// Notes a remembered property whose stored value was changed outside the setup.
        /// </summary>
        public void FeedbackRememberPropertyPatternPropertiesChanged(string propertyName)
        {
            if (!_changedRememberProperties.Contains(propertyName))
            {
                _changedRememberProperties.Add(propertyName);
            }
        }

        /// <summary>
        /// Builds the feedback document for the last action and writes it beside Burn's log. An
        /// error adds the event log entries written since the setup started.
        /// </summary>
        public void SendFeedback()
        {
            try
            {
                var feedback = new SetupFeedback();
                feedback.Initialize(Manifest);
                feedback.RefreshData(CurrentAction);

                var data = feedback.FeedbackData.BootstrapperData;
                // This stays Unknown when feedback is sent before any action completed.
                data.ProductInfo.InstallResult = _installResult.ToString();
                // The UI's install mode text, when set, takes the place of the action name.
                data.ProductInfo.InstallMode = _installModeForFeedback ?? CurrentAction.ToString();
                data.ProductInfo.ErrorMessage = LastErrorMessage ?? string.Empty;
                data.ProductInfo.BundleTag = BundleTag;
                int setupType;
                // The setup type is set only when the variable holds an integer. Otherwise the
                // feedback keeps its own value.
                if (int.TryParse(Convert.ToString(GetVariable(Settings.GetDescription(SettingsVariable.Setup)), CultureInfo.InvariantCulture), out setupType))
                {
                    data.ProductInfo.SetupType = setupType;
                }
                // All entries since the engine was created, in the order Burn raised them.
                foreach (var entry in _packageFeedback)
                {
                    data.ModifyPackage(entry.Item1, entry.Item2, entry.Item3);
                }
                foreach (var propertyName in _changedRememberProperties)
                {
                    data.RememberPropertyPatternInfo.Add(new SetupFeedbackRememberPropertyPattern { PropertyName = propertyName, IsPropertyChanged = true });
                }

                string folder = FeedbackFolder;
                // The stamp has one-second resolution. Two feedbacks in the same second share a
                // name, and FileMode.Create overwrites the first.
                string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
                FeedbackFile = Path.Combine(folder, "SetupFeedback_" + stamp + ".xml");
                using (var stream = new FileStream(FeedbackFile, FileMode.Create))
                {
                    new XmlSerializer(typeof(SetupFeedback)).Serialize(stream, feedback);
                }
                Log(LogLevel.Standard, "Feedback written to " + FeedbackFile);

                // Failed also covers a cancel (see Complete), so a canceled action exports the
                // event log too.
                if (_installResult == InstallResult.Failed)
                {
                    new EventLogData().ExportToXml(Path.Combine(folder, "EventLog_" + stamp + ".xml"), _startTime);
                }
            }
            catch (Exception e)
            {
                // Every failure is only logged, so SendFeedback never throws into the UI.
                Log(LogLevel.Error, "Feedback could not be made: " + e);
            }
        }

        private string FeedbackFolder
        {
            get
            {
                // Uses Burn's log folder when it exists. A missing WixBundleLog gives an empty
                // string, which falls back to the user's temp folder.
                var logFile = Convert.ToString(GetVariable("WixBundleLog"), CultureInfo.InvariantCulture);
                var folder = string.IsNullOrEmpty(logFile) ? null : Path.GetDirectoryName(logFile);
                return string.IsNullOrEmpty(folder) || !Directory.Exists(folder) ? Path.GetTempPath() : folder;
            }
        }

        #endregion

        #region Burn events

        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            Log(LogLevel.Standard, "Detect begins for " + e.PackageCount + " packages; installed = " + e.Installed);
            // Clearing here makes a repeated detect replace earlier results instead of mixing with
            // them.
            _packageStates.Clear();
            _relatedBundles.Clear();
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            Log(LogLevel.Standard, "Related bundle " + e.ProductCode + " (" + e.RelationType + ", " + e.Version + "): " + e.Operation);
            // The indexer is used, not Add, so a bundle reported twice keeps its last operation
            // instead of throwing.
            _relatedBundles[e.ProductCode] = e.Operation;
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            _packageStates[e.PackageId] = e.State;
            _packageFeedback.Add(Tuple.Create(e.PackageId, "state", e.State.ToString()));
        }

        /// <summary>
        /// Sets the mode: blocked while the data's database migration runs or when a newer version
        /// is installed, maintenance when this bundle is installed, update over an older version,
        /// else installation.
        /// </summary>
        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // A missing variable becomes an empty string, which skips the migration check. Quotes
            // are removed before the value is used as a path.
            string dataPath = Convert.ToString(GetVariable(Settings.GetDescription(SettingsVariable.DataDir)), CultureInfo.InvariantCulture).Replace("\"", string.Empty);

            // The checks below are ordered by priority: a running migration blocks even an
            // installed bundle.
            if (!string.IsNullOrWhiteSpace(dataPath) && DbMigrationProperty.Initialize(dataPath) && DbMigrationProperty.IsDbMigrationActive() == true)
            {
                InstallationMode = InstallationMode.Blocked;
            }
            else if (string.Equals(Convert.ToString(GetVariable("WixBundleInstalled"), CultureInfo.InvariantCulture), "1", StringComparison.Ordinal))
            {
                InstallationMode = InstallationMode.Maintenance;
            }
            else if (_relatedBundles.Values.Any(operation => operation == RelatedOperation.Downgrade))
            {
                InstallationMode = InstallationMode.Blocked;
            }
            else if (_relatedBundles.Values.Any(operation => operation == RelatedOperation.MajorUpgrade || operation == RelatedOperation.MinorUpdate))
            {
                InstallationMode = InstallationMode.Update;
            }
            else
            {
                InstallationMode = InstallationMode.Installation;
            }
            Log(LogLevel.Standard, "Detect complete (" + e.Status + "), installation mode: " + InstallationMode);

            // Raised after InstallationMode is final, so handlers read the mode this detect
            // decided.
            Detect?.Invoke(this, EventArgs.Empty);
        }

        private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            _packageFeedback.Add(Tuple.Create(e.PackageId, "requested", e.State.ToString()));
        }

        private void OnPlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            _packageFeedback.Add(Tuple.Create(e.PackageId, "action", e.Execute.ToString()));
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Apply runs only after a successful plan (status not negative) with no cancel. A
            // cancel is reported as the user-exit HRESULT, whatever the plan's status.
            if (e.Status >= 0 && !_canceled)
            {
                // IntPtr.Zero passes no parent window handle.
                _bootstrapperApplication.Engine.Apply(IntPtr.Zero);
                return;
            }
            Complete(_canceled ? UserExitHResult : e.Status);
        }

        private void OnApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            StatusMessage = _initializationMessage;
            CheckCanceled(e);
        }

        /// <summary>
        /// The user answers the elevation prompt now, so the UI is faded until Burn goes on.
        /// </summary>
        private void OnElevate(object sender, ElevateEventArgs e)
        {
            // Remembered so that EnableUIIfDisabled raises EnableUI once per DisableUI.
            _uiDisabled = true;
            DisableUI?.Invoke(this, EventArgs.Empty);
        }

        private void OnCacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            StatusMessage = e.Operation == CacheOperation.Download ? _downloadingMessage : _extractingFilesMessage;
            CheckCanceled(e);
        }

        private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            var package = Manifest.Packages.FirstOrDefault(p => string.Equals(p.Id, e.PackageId, StringComparison.OrdinalIgnoreCase));
            // A package not found in the manifest is shown by its id.
            StatusMessage = (package == null ? e.PackageId : package.DisplayName) + " " + _getsInstalledMessage;
            CheckCanceled(e);
        }

        private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            _packageFeedback.Add(Tuple.Create(e.PackageId, "result", e.Status.ToString(CultureInfo.InvariantCulture)));
            // The export settings are read again for each package, so a change to the variable
            // applies from the next package on.
            _registryExporter.ExportPath = FeedbackFolder;
            _registryExporter.AllowExport = string.Equals(Convert.ToString(GetVariable(Settings.GetDescription(SettingsVariable.IncludeRegistryDumpInFeedback)), CultureInfo.InvariantCulture), "1", StringComparison.Ordinal);
            _registryExporter.ExportState(e.PackageId);
            CheckCanceled(e);
        }

        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            Log(LogLevel.Error, "Error " + e.ErrorCode + " in package " + e.PackageId + ": " + e.ErrorMessage);
            // Kept for Complete's log and for the feedback. A later error replaces it, and Start
            // clears it.
            LastErrorMessage = e.ErrorMessage;
            CheckCanceled(e);
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // Any restart kind other than None counts. It is set before Complete so the outcome
            // handlers see it.
            Restart = e.Restart != ApplyRestart.None;
            Complete(e.Status);
        }

        /// <summary>
        /// Windows is ending the session: refused while an action runs, else the UI closes.
        /// </summary>
        private void OnSystemShutdown(object sender, SystemShutdownEventArgs e)
        {
            if (IsRunning)
            {
                // Answering Cancel refuses the session end while an action runs.
                e.Result = Result.Cancel;
                return;
            }
            ShutdownRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Complete(int status)
        {
            // IsRunning is cleared before the outcome events, so a handler can start the next
            // action and a shutdown is no longer refused.
            IsRunning = false;
            EnableUIIfDisabled();
            var args = new ExecuteCompleteEventArgs(status);
            // The flag wins over the status, so a cancel still reports as canceled even when Burn
            // returned 0.
            if (_canceled || status == UserExitHResult || status == UserExitCode)
            {
                Log(LogLevel.Standard, CurrentAction + " canceled");
                // A cancel is recorded as Failed in the feedback.
                _installResult = InstallResult.Failed;
                InstallationCanceled?.Invoke(this, args);
            }
            else if (status != 0)
            {
                Log(LogLevel.Error, CurrentAction + " failed with " + status + ": " + LastErrorMessage);
                _installResult = InstallResult.Failed;
                InstallationError?.Invoke(this, args);
            }
            else
            {
                Log(LogLevel.Standard, CurrentAction + " succeeded" + (Restart ? ", restart required" : string.Empty));
                _installResult = InstallResult.Success;
                InstallationSuccess?.Invoke(this, args);
            }
        }

        private void CheckCanceled(ResultEventArgs e)
        {
            if (_canceled)
            {
                // This only ever sets Cancel. It never overrides a result when no cancel was asked
                // for.
                e.Result = Result.Cancel;
            }
        }

        private void EnableUIIfDisabled()
        {
            if (_uiDisabled)
            {
                _uiDisabled = false;
                EnableUI?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void LogBootstrapperExeInfo()
        {
            var source = Convert.ToString(GetVariable("WixBundleOriginalSource"), CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(source))
            {
                return;
            }
            try
            {
                var exeInfo = new BootstrapperExeInfo(source);
                Log(LogLevel.Standard, "Bootstrapper " + exeInfo.FileName + " in " + exeInfo.DirectoryName + ", original name '" + exeInfo.OriginalFileName + "', renamed: " + exeInfo.IsRenamed);
            }
            catch (Exception e)
            {
                Log(LogLevel.Verbose, "Bootstrapper file information not read: " + e.Message);
            }
        }

        private static T LoadXml<T>(string file) where T : class
        {
            // A missing file is logged at Standard level and a parse error at Error level. Both
            // give null, and the caller falls back to an empty model.
            if (!File.Exists(file))
            {
                Log(LogLevel.Standard, "File not found: " + file);
                return null;
            }
            try
            {
                using (var stream = File.OpenRead(file))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Log(LogLevel.Error, "File " + file + " could not be read: " + e.Message);
                return null;
            }
        }
    }
}
