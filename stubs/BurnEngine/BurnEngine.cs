// Stand-in for the WiX Burn engine (the native host of a bootstrapper application), which is not
// rebuilt here. It implements BootstrapperCore's IBootstrapperEngine: it keeps the bundle's
// variables, writes the log, and answers Detect, Plan and Apply by raising the bootstrapper
// application's events for the packages of the Burn manifest ("0") it is given, on an engine
// thread of its own as Burn does. It installs nothing: the packages' and bundles' states live in a
// small machine-state XML file. Layout copies the bundle file and the external payloads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Stubs.Burn
{
    public sealed class BurnEngine : IBootstrapperEngine, IDisposable
    {
        private const int ENotFound = unchecked((int)0x80070490);
        private const int EMoreData = unchecked((int)0x800700EA);
        private const int EFileNotFound = unchecked((int)0x80070002);
        private const int EUserExit = unchecked((int)0x80070642);
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/wix/2008/Burn";

        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly List<string> _log = new List<string>();
        private readonly List<PackageInfo> _packages = new List<PackageInfo>();
        private readonly Dictionary<string, XElement> _payloads = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Tuple<string, RelationType>> _relatedCodes = new List<Tuple<string, RelationType>>();
        private readonly Dictionary<string, ActionState> _plan = new Dictionary<string, ActionState>();
        private readonly string _bundleFile;
        private readonly string _stateFile;
        private readonly string _logFile;
        private readonly string _bundleId;
        private readonly Version _bundleVersion;
        private readonly bool _perMachine;
        private readonly Thread _thread;
        private IBootstrapperApplication _application;
        private LaunchAction _plannedAction;
        private XDocument _state;

        /// <param name="applicationFolder">Folder with the Burn manifest "0" (the bootstrapper application's folder).</param>
        /// <param name="bundleFile">The bundle's file; layout copies it, its folder holds the external payloads.</param>
        /// <param name="stateFile">Machine state (installed bundles and packages); null keeps it in memory.</param>
        /// <param name="logFile">Burn's log file (WixBundleLog); null keeps the log in memory only.</param>
        public BurnEngine(string applicationFolder, string bundleFile, string stateFile, string logFile)
        {
            _bundleFile = bundleFile;
            _stateFile = stateFile;
            _logFile = logFile;
            _state = stateFile != null && File.Exists(stateFile) ? XDocument.Load(stateFile) : new XDocument(new XElement("Machine"));

            var manifest = XDocument.Load(Path.Combine(applicationFolder, "0")).Root;
            var registration = manifest.Element(Ns + "Registration") ?? new XElement(Ns + "Registration");
            _bundleId = (string)registration.Attribute("Id") ?? Guid.Empty.ToString("B");
            _bundleVersion = Version.Parse((string)registration.Attribute("Version") ?? "0.0.0.0");
            _perMachine = (string)registration.Attribute("PerMachine") == "yes";
            foreach (var related in manifest.Elements(Ns + "RelatedBundle"))
            {
                RelationType relation;
                Enum.TryParse((string)related.Attribute("Action"), true, out relation);
                _relatedCodes.Add(Tuple.Create((string)related.Attribute("Id"), relation));
            }
            foreach (var payload in manifest.Descendants(Ns + "Payload"))
            {
                _payloads[(string)payload.Attribute("Id")] = payload;
            }
            var chain = manifest.Element(Ns + "Chain");
            if (chain != null)
            {
                foreach (var package in chain.Elements().Where(e => e.Name.LocalName.EndsWith("Package", StringComparison.Ordinal)))
                {
                    _packages.Add(new PackageInfo(package));
                }
            }

            var arp = registration.Element(Ns + "Arp");
            _variables["WixBundleName"] = arp == null ? string.Empty : (string)arp.Attribute("DisplayName");
            _variables["WixBundleVersion"] = _bundleVersion;
            _variables["WixBundleProviderKey"] = (string)registration.Attribute("ProviderKey") ?? _bundleId;
            _variables["WixBundleTag"] = (string)registration.Attribute("Tag") ?? string.Empty;
            _variables["WixBundleOriginalSource"] = bundleFile ?? string.Empty;
            _variables["WixBundleLog"] = logFile ?? string.Empty;
            _variables["CommonAppDataFolder"] = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar;
            _variables["ServicePackLevel"] = 0L;
            foreach (var variable in manifest.Elements(Ns + "Variable"))
            {
                var value = (string)variable.Attribute("Value");
                if (value == null)
                {
                    continue;
                }
                switch ((string)variable.Attribute("Type"))
                {
                    case "numeric":
                        _variables[(string)variable.Attribute("Id")] = long.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "version":
                        _variables[(string)variable.Attribute("Id")] = Version.Parse(value.TrimStart('v'));
                        break;
                    default:
                        _variables[(string)variable.Attribute("Id")] = value;
                        break;
                }
            }

            _thread = new Thread(() =>
            {
                foreach (var work in _queue.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true, Name = "Burn engine stand-in" };
            _thread.Start();
        }

        #region Host side

        /// <summary>
        /// Creates the bootstrapper application through BootstrapperCore's own factory, which
        /// reads the wix.bootstrapper/host section of the application's configuration file.
        /// Command-line NAME=VALUE pairs become variables, as Burn does.
        /// </summary>
        public BootstrapperApplication CreateApplication(LaunchAction action, string commandLine)
        {
            foreach (Match pair in Regex.Matches(commandLine ?? string.Empty, "([A-Za-z_][A-Za-z0-9_.]*)=(\"[^\"]*\"|\\S*)"))
            {
                _variables[pair.Groups[1].Value] = pair.Groups[2].Value.Trim('"');
            }
            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", Display.Full);
            SetField(command, "restart", Restart.Prompt);
            SetField(command, "wzCommandLine", commandLine ?? string.Empty);
            SetField(command, "resume", ResumeType.None);
            SetField(command, "relation", RelationType.None);
            var boxed = (Command)command;
            var application = (BootstrapperApplication)new BootstrapperApplicationFactory().Create(this, ref boxed);
            _application = application;
            Log(LogLevel.Standard, "Bootstrapper application " + application.GetType().FullName + " created for " + action);
            return application;
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            _thread.Join(TimeSpan.FromSeconds(5));
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        #endregion

        #region Variables, log, strings

        public int GetVariableString(string name, IntPtr value, ref int valueLength)
        {
            object stored;
            if (!TryGetVariable(name, out stored))
            {
                return ENotFound;
            }
            return CopyString(Convert.ToString(stored, CultureInfo.InvariantCulture) ?? string.Empty, value, ref valueLength);
        }

        private static long VersionToLong(Version version)
        {
            return ((long)(ushort)version.Major << 48) | ((long)(ushort)version.Minor << 32) | ((long)(ushort)Math.Max(version.Build, 0) << 16) | (ushort)Math.Max(version.Revision, 0);
        }

        /// <summary>
        /// Fills [NAME] with the variable's value (empty when unset); [\x] gives x.
        /// </summary>
        public int FormatString(string format, StringBuilder value, ref int valueLength)
        {
            string result = Format(format);
            if (valueLength <= result.Length)
            {
                valueLength = result.Length;
                return EMoreData;
            }
            value.Clear().Append(result);
            valueLength = result.Length;
            return 0;
        }

        private string Format(string format)
        {
            return Regex.Replace(format ?? string.Empty, @"\[(\\.|[^\[\]]+)\]", match =>
            {
                string inner = match.Groups[1].Value;
                if (inner.StartsWith("\\", StringComparison.Ordinal))
                {
                    return inner.Substring(1);
                }
                object stored;
                return TryGetVariable(inner, out stored) ? Convert.ToString(stored, CultureInfo.InvariantCulture) : string.Empty;
            });
        }

        public void Log(LogLevel level, string message)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + level + ": " + message;
            lock (_log)
            {
                _log.Add(line);
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, line + Environment.NewLine);
                }
            }
        }

        public void SetVariableNumeric(string name, long value)
        {
            _variables[name] = value;
        }

        public void SetVariableString(string name, IntPtr value)
        {
            if (value == IntPtr.Zero)
            {
                _variables.Remove(name);
                return;
            }
            _variables[name] = Marshal.PtrToStringUni(value);
        }

        public void SetVariableVersion(string name, long value)
        {
            _variables[name] = new Version((int)((value >> 48) & 0xFFFF), (int)((value >> 32) & 0xFFFF), (int)((value >> 16) & 0xFFFF), (int)(value & 0xFFFF));
        }

        private bool TryGetVariable(string name, out object value)
        {
            if (name == "WixBundleInstalled")
            {
                value = IsBundleRegistered(_bundleId) ? 1L : 0L;
                return true;
            }
            return _variables.TryGetValue(name ?? string.Empty, out value);
        }

        private static int CopyString(string text, IntPtr buffer, ref int capacity)
        {
            if (buffer == IntPtr.Zero || capacity <= text.Length)
            {
                capacity = text.Length + 1;
                return EMoreData;
            }
            Marshal.Copy(text.ToCharArray(), 0, buffer, text.Length);
            Marshal.WriteInt16(buffer, text.Length * 2, 0);
            capacity = text.Length;
            return 0;
        }

        #endregion

        #region Not used by the setup

        /// <summary>
        /// Every member in this region throws NotSupportedException, whereas the Burn engine
        /// implements all of them. A bootstrapper application that reads a numeric or version
        /// variable, evaluates a condition, or elevates outside Apply fails here.
        /// </summary>
        public void GetPackageCount(out int packageCount)
        {
            throw new NotSupportedException("The Burn stand-in counts its packages in DetectBegin only.");
        }

        public int GetVariableNumeric(string name, out long value)
        {
            throw new NotSupportedException("The Burn stand-in reads variables as strings only.");
        }

        public int GetVariableVersion(string name, out long value)
        {
            throw new NotSupportedException("The Burn stand-in reads variables as strings only.");
        }

        public int EscapeString(string input, StringBuilder value, ref int valueLength)
        {
            throw new NotSupportedException("The Burn stand-in escapes no strings.");
        }

        public void EvaluateCondition(string condition, out bool value)
        {
            throw new NotSupportedException("The Burn stand-in evaluates no conditions.");
        }

        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result)
        {
            throw new NotSupportedException("The Burn stand-in runs no embedded bundles.");
        }

        public void SendEmbeddedProgress(int progressPercentage, int overallPercentage, out int result)
        {
            throw new NotSupportedException("The Burn stand-in runs no embedded bundles.");
        }

        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize)
        {
            throw new NotSupportedException("The Burn stand-in has no update source.");
        }

        public void SetLocalSource(string packageOrContainerId, string payloadId, string path)
        {
            throw new NotSupportedException("The Burn stand-in resolves sources from the bundle's folder only.");
        }

        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password)
        {
            throw new NotSupportedException("The Burn stand-in downloads nothing.");
        }

        public int Elevate(IntPtr hwndParent)
        {
            throw new NotSupportedException("The Burn stand-in elevates during Apply only.");
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeForElevationId, string arguments, int waitForInputIdleTimeout)
        {
            throw new NotSupportedException("The Burn stand-in launches no approved executables.");
        }

        #endregion

        #region Detect, plan, apply

        public void CloseSplashScreen()
        {
            Log(LogLevel.Verbose, "Splash screen closed.");
        }

        /// <summary>
        /// Quit only writes a log line here. In Burn it ends the engine with this exit code, but
        /// here the engine thread keeps taking work until Dispose.
        /// </summary>
        public void Quit(int exitCode)
        {
            Log(LogLevel.Standard, "Quit with exit code " + exitCode);
        }

        public void Detect(IntPtr hwndParent)
        {
            _queue.Add(() =>
            {
                var ba = _application;
                bool installed = IsBundleRegistered(_bundleId);
                if (ba.OnDetectBegin(installed, _packages.Count) == Result.Cancel)
                {
                    ba.OnDetectComplete(EUserExit);
                    return;
                }
                foreach (var bundle in _state.Root.Elements("Bundle").Where(b => (string)b.Attribute("Id") != _bundleId))
                {
                    var related = _relatedCodes.FirstOrDefault(code => string.Equals(code.Item1, (string)bundle.Attribute("UpgradeCode"), StringComparison.OrdinalIgnoreCase));
                    if (related == null)
                    {
                        continue;
                    }
                    var version = Version.Parse((string)bundle.Attribute("Version"));
                    var operation = related.Item2 != RelationType.Upgrade ? RelatedOperation.None
                        : version < _bundleVersion ? RelatedOperation.MajorUpgrade
                        : version > _bundleVersion ? RelatedOperation.Downgrade : RelatedOperation.None;
                    ba.OnDetectRelatedBundle((string)bundle.Attribute("Id"), related.Item2, (string)bundle.Attribute("Tag") ?? string.Empty, _perMachine, VersionToLong(version), operation);
                }
                foreach (var package in _packages)
                {
                    ba.OnDetectPackageBegin(package.Id);
                    ba.OnDetectPackageComplete(package.Id, 0, GetPackageState(package.Id));
                }
                ba.OnDetectComplete(0);
            });
        }

        /// <summary>
        /// Install asks for every package present, uninstall for the non-permanent ones absent,
        /// repair for the present ones repaired; layout and update run no package.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            _queue.Add(() =>
            {
                var ba = _application;
                _plan.Clear();
                _plannedAction = action;
                if (ba.OnPlanBegin(_packages.Count) == Result.Cancel)
                {
                    ba.OnPlanComplete(EUserExit);
                    return;
                }
                foreach (var package in _packages)
                {
                    var current = GetPackageState(package.Id);
                    var requested = RequestState.None;
                    switch (action)
                    {
                        case LaunchAction.Install:
                            requested = RequestState.Present;
                            break;
                        case LaunchAction.Uninstall:
                            requested = package.Permanent ? RequestState.None : RequestState.Absent;
                            break;
                        case LaunchAction.Repair:
                            requested = current == PackageState.Present ? RequestState.Repair : RequestState.Present;
                            break;
                    }
                    if (ba.OnPlanPackageBegin(package.Id, ref requested) == Result.Cancel)
                    {
                        ba.OnPlanComplete(EUserExit);
                        return;
                    }
                    var execute = ActionState.None;
                    if (requested == RequestState.Present && current != PackageState.Present)
                    {
                        execute = ActionState.Install;
                    }
                    else if ((requested == RequestState.Absent || requested == RequestState.ForceAbsent) && current == PackageState.Present)
                    {
                        execute = ActionState.Uninstall;
                    }
                    else if (requested == RequestState.Repair)
                    {
                        execute = ActionState.Repair;
                    }
                    _plan[package.Id] = execute;
                    var rollback = execute == ActionState.Install ? ActionState.Uninstall : execute == ActionState.Uninstall ? ActionState.Install : ActionState.None;
                    ba.OnPlanPackageComplete(package.Id, 0, current, requested, execute, rollback);
                }
                ba.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            _queue.Add(() =>
            {
                var ba = _application;
                var restart = ApplyRestart.None;
                // A failed Apply only restores this snapshot of the machine state. Burn runs the
                // planned rollback actions instead, and none of them run here.
                var savedState = new XDocument(_state);
                int status = ApplyPlan(ba, ref restart);
                if (status != 0)
                {
                    Log(LogLevel.Standard, "Rolling back, status " + status);
                    _state = savedState;
                    restart = ApplyRestart.None;
                }
                else if (_stateFile != null)
                {
                    _state.Save(_stateFile);
                }
                ba.OnApplyComplete(status, restart);
            });
        }

        private int ApplyPlan(IBootstrapperApplication ba, ref ApplyRestart restart)
        {
            if (ba.OnApplyBegin() == Result.Cancel)
            {
                return EUserExit;
            }
            bool layout = _plannedAction == LaunchAction.Layout;
            // Only the OnElevate event is raised. No elevated process is started, as Burn would do
            // for a per-machine bundle.
            if (_perMachine && !layout && ba.OnElevate() == Result.Cancel)
            {
                return EUserExit;
            }
            bool register = _plannedAction == LaunchAction.Install || _plannedAction == LaunchAction.Repair;
            if (register)
            {
                if (ba.OnRegisterBegin() == Result.Cancel)
                {
                    return EUserExit;
                }
                ba.OnRegisterComplete(0);
            }

            int status = Cache(ba, layout);
            if (status != 0 || layout)
            {
                return status;
            }

            var executing = _packages.Where(p => _plan.ContainsKey(p.Id) && _plan[p.Id] != ActionState.None).ToList();
            if (ba.OnExecuteBegin(executing.Count) == Result.Cancel)
            {
                return EUserExit;
            }
            for (int i = 0; i < executing.Count; i++)
            {
                var package = executing[i];
                var action = _plan[package.Id];
                if (ba.OnExecutePackageBegin(package.Id, true) == Result.Cancel
                    || ba.OnExecuteProgress(package.Id, 100, (i + 1) * 100 / executing.Count) == Result.Cancel)
                {
                    ba.OnExecuteComplete(EUserExit);
                    return EUserExit;
                }
                SetPackageState(package.Id, action == ActionState.Uninstall ? PackageState.Absent : PackageState.Present);
                var packageRestart = string.Equals(Format(package.Reboot), "Force", StringComparison.OrdinalIgnoreCase) && action != ActionState.Uninstall ? ApplyRestart.RestartRequired : ApplyRestart.None;
                if (packageRestart != ApplyRestart.None)
                {
                    restart = packageRestart;
                }
                ba.OnExecutePackageComplete(package.Id, 0, packageRestart, 0);
            }
            ba.OnExecuteComplete(0);

            if (_plannedAction == LaunchAction.Install || _plannedAction == LaunchAction.Repair)
            {
                RegisterBundle();
            }
            else if (_plannedAction == LaunchAction.Uninstall)
            {
                ba.OnUnregisterBegin();
                _state.Root.Elements("Bundle").Where(b => (string)b.Attribute("Id") == _bundleId).Remove();
                ba.OnUnregisterComplete(0);
            }
            return 0;
        }

        /// <summary>
        /// Acquires the payloads of the packages to install (all packages for a layout): embedded
        /// ones are in the bundle, external ones must lie beside the bundle file. A layout copies
        /// the bundle file and the external payloads to WixBundleLayoutDirectory.
        /// </summary>
        private int Cache(IBootstrapperApplication ba, bool layout)
        {
            string layoutDirectory = null;
            if (layout)
            {
                object directory;
                TryGetVariable("WixBundleLayoutDirectory", out directory);
                layoutDirectory = Convert.ToString(directory, CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(layoutDirectory))
                {
                    return ReportError(ba, null, unchecked((int)0x80070057), "No layout directory is set.");
                }
                Directory.CreateDirectory(layoutDirectory);
                if (_bundleFile != null && File.Exists(_bundleFile))
                {
                    File.Copy(_bundleFile, Path.Combine(layoutDirectory, Path.GetFileName(_bundleFile)), true);
                }
            }
            if (ba.OnCacheBegin() == Result.Cancel)
            {
                return EUserExit;
            }
            string sourceFolder = _bundleFile == null ? string.Empty : Path.GetDirectoryName(_bundleFile);
            foreach (var package in _packages.Where(p => layout || (_plan.ContainsKey(p.Id) && (_plan[p.Id] == ActionState.Install || _plan[p.Id] == ActionState.Repair))))
            {
                var payloads = package.PayloadIds.Where(_payloads.ContainsKey).Select(id => _payloads[id]).ToList();
                long size = payloads.Sum(p => (long?)p.Attribute("FileSize") ?? 0);
                if (ba.OnCachePackageBegin(package.Id, payloads.Count, size) == Result.Cancel)
                {
                    return EUserExit;
                }
                int status = 0;
                foreach (var payload in payloads)
                {
                    string payloadId = (string)payload.Attribute("Id");
                    string filePath = (string)payload.Attribute("FilePath") ?? payloadId;
                    bool external = (string)payload.Attribute("Packaging") == "external";
                    string source = Path.Combine(sourceFolder, filePath);
                    if (ba.OnCacheAcquireBegin(package.Id, payloadId, external ? CacheOperation.Copy : CacheOperation.Extract, source) == Result.Cancel)
                    {
                        return EUserExit;
                    }
                    if (external && !File.Exists(source))
                    {
                        status = ReportError(ba, package.Id, EFileNotFound, "The payload " + filePath + " was not found beside the bundle.");
                    }
                    else if (layout && external)
                    {
                        string target = Path.Combine(layoutDirectory, filePath);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(source, target, true);
                    }
                    long payloadSize = (long?)payload.Attribute("FileSize") ?? 0;
                    if (status == 0 && ba.OnCacheAcquireProgress(package.Id, payloadId, payloadSize, payloadSize, 100) == Result.Cancel)
                    {
                        return EUserExit;
                    }
                    ba.OnCacheAcquireComplete(package.Id, payloadId, status, 0);
                    if (status != 0)
                    {
                        break;
                    }
                }
                ba.OnCachePackageComplete(package.Id, status, 0);
                if (status != 0)
                {
                    ba.OnCacheComplete(status);
                    return status;
                }
            }
            ba.OnCacheComplete(0);
            return 0;
        }

        private int ReportError(IBootstrapperApplication ba, string packageId, int code, string message)
        {
            Log(LogLevel.Error, message);
            ba.OnError(ErrorType.Apply, packageId, code, message, 0, 0, new string[0], 0);
            return code;
        }

        #endregion

        #region Machine state

        private bool IsBundleRegistered(string bundleId)
        {
            return _state.Root.Elements("Bundle").Any(b => (string)b.Attribute("Id") == bundleId);
        }

        private PackageState GetPackageState(string packageId)
        {
            var package = _state.Root.Elements("Package").FirstOrDefault(p => (string)p.Attribute("Id") == packageId);
            PackageState state;
            return package != null && Enum.TryParse((string)package.Attribute("State"), out state) ? state : PackageState.Absent;
        }

        private void SetPackageState(string packageId, PackageState state)
        {
            _state.Root.Elements("Package").Where(p => (string)p.Attribute("Id") == packageId).Remove();
            _state.Root.Add(new XElement("Package", new XAttribute("Id", packageId), new XAttribute("State", state)));
        }

        /// <summary>
        /// Registers this bundle and removes the older bundles of its upgrade codes it replaced.
        /// </summary>
        private void RegisterBundle()
        {
            var upgradeCode = _relatedCodes.Where(code => code.Item2 == RelationType.Upgrade).Select(code => code.Item1).FirstOrDefault() ?? string.Empty;
            _state.Root.Elements("Bundle").Where(b => (string)b.Attribute("Id") == _bundleId
                || (string.Equals((string)b.Attribute("UpgradeCode"), upgradeCode, StringComparison.OrdinalIgnoreCase) && Version.Parse((string)b.Attribute("Version")) < _bundleVersion)).Remove();
            object tag;
            TryGetVariable("WixBundleTag", out tag);
            _state.Root.Add(new XElement("Bundle", new XAttribute("Id", _bundleId), new XAttribute("UpgradeCode", upgradeCode),
                new XAttribute("Version", _bundleVersion), new XAttribute("Tag", Convert.ToString(tag, CultureInfo.InvariantCulture))));
        }

        #endregion

        private sealed class PackageInfo
        {
            public PackageInfo(XElement package)
            {
                Id = (string)package.Attribute("Id");
                Permanent = (string)package.Attribute("Permanent") == "yes";
                PayloadIds = package.Elements(Ns + "PayloadRef").Select(p => (string)p.Attribute("Id")).ToList();
                Reboot = package.Elements(Ns + "MsiProperty").Where(p => (string)p.Attribute("Id") == "REBOOT").Select(p => (string)p.Attribute("Value")).FirstOrDefault();
            }

            public string Id { get; }

            public bool Permanent { get; }

            public List<string> PayloadIds { get; }

            /// <summary>
            /// The MSI property REBOOT (formatted with the variables): Force asks for a restart
            /// after the package is installed.
            /// </summary>
            public string Reboot { get; }
        }
    }
}
