/*
 * Connects the installation engine, the page state machine and the main window for the
 * bootstrapper UI. Each command handler first optionally validates the current page, then tells
 * the state machine which page to show. It pushes the settings variables into the engine and runs
 * a main-window hook before the action. Only then does it start the engine operation. When the
 * engine finishes, it raises success, error or cancel events. These come back here, where
 * after-action hooks run, feedback is optionally sent and the state machine is asked for the
 * result page.
 */
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.LxFairuse;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows.Input;

namespace Valvavel.Bootstrapper.UI.Common
{
    public class ViewModel
    {
        #region Commands
        /// <summary>
        /// Command objects for view bindings; they are all created in the constructor and never
        /// replaced.
        /// </summary>
        public ICommand NextCommand { get; }
        public ICommand PreviousCommand { get; }
        public ICommand InstallCommand { get; }
        public ICommand DownloadCommand { get; }
        public ICommand UninstallCommand { get; }
        public ICommand RepairCommand { get; }
        public ICommand CancelInstallationCommand { get; }
        public ICommand FinishCommand { get; }
        public ICommand FinishAndStartAppCommandLannetra { get; }
        public ICommand FinishAndStartAppCommandTallatix { get; }
        public ICommand UpgradeToMultiuserCommand { get; }
        public ICommand SaveLicenseCommand { get; }
        public ICommand UpdateCommand { get; }

        #endregion

        #region Members

        private readonly StateMachine _stateMachine;
        private readonly Valvavel.Bootstrapper.Engine.InstallationEngine _installationEngine;
        private readonly MainWindowBase _mainWindow;
        private readonly Settings _settings;
        private readonly BootstrapperApplication _bootstrapperApp;

        #endregion

        #region Constructor

        /// <summary>
        /// Every field, every engine subscription and every command is set only inside the
        /// installationEngine check. The six engine events are routed to the private handlers
        /// below.
        /// </summary>
        public ViewModel(StateMachine stateMachine, Engine.InstallationEngine installationEngine, MainWindowBase mainWindow, Settings settings, BootstrapperApplication ba)
        {
            if (installationEngine != null)
            {
                _stateMachine = stateMachine;
                _installationEngine = installationEngine;
                _installationEngine.InstallationSuccess += this.InstallationSuccess;
                _installationEngine.InstallationError += this.InstallationError;
                _installationEngine.InstallationCanceled += this.InstallationCanceled;
                _installationEngine.DisableUI += this.DisableUI;
                _installationEngine.EnableUI += this.EnableUI;
                _installationEngine.ShutdownRequested += ShutdownRequested;
                _mainWindow = mainWindow;
                _settings = settings;
                _bootstrapperApp = ba;

                NextCommand = new ActionCommand(OnNextExecuted);
                PreviousCommand = new ActionCommand(OnPreviousExecuted);
                InstallCommand = new ActionCommand(OnInstallExecuted);
                DownloadCommand = new ActionCommand(OnDownloadExecuted);
                UninstallCommand = new ActionCommand(OnUninstallExecuted);
                RepairCommand = new ActionCommand(OnRepairExecuted);
                CancelInstallationCommand = new ActionCommand(OnCancelInstallationExecuted);
                FinishCommand = new ActionCommand(OnFinishExecuted);
                // The two finish-and-start commands differ only in that Lannetra passes
                // StartApplicationArguments and Tallatix passes none.
                FinishAndStartAppCommandLannetra = new ActionCommand(OnFinishAndStartAppExecutedLannetra);
                UpgradeToMultiuserCommand = new ActionCommand(OnUpgradeToMultiuserExecuted);
                FinishAndStartAppCommandTallatix = new ActionCommand(OnFinishAndStartAppExecutedTallatix);
                SaveLicenseCommand = new ActionCommand(OnSaveLicenseExecuted);
                UpdateCommand = new ActionCommand(OnUpdateExecuted);
            }
        }

        #endregion

        #region Eventhandling
        /// <summary>
        /// Engine requests to lock or unlock the UI are forwarded unchanged to the main window.
        /// </summary>
        private void EnableUI(object sender, EventArgs e)
        {
            _mainWindow.EnableUI();
        }

        private void DisableUI(object sender, EventArgs e)
        {
            _mainWindow.DisableUI();
        }

        /// <summary>
        /// Logs through the bootstrapper engine before closing the main window, so the request
        /// appears in the log even if the shutdown ends the process.
        /// </summary>
        private void ShutdownRequested(object sender, EventArgs e)
        {
            _bootstrapperApp.Engine.Log(LogLevel.Standard, $"shutdown request received");
            _mainWindow.Shutdown();
        }

        /// <summary>
        /// Runs in this order: log the action; write the fairuse file unless the run was
        /// download-only; run the after-action hook for Install, Repair or Uninstall; optionally
        /// send feedback; and finally let the state machine pick the success page. For Install, one
        /// hook return value diverts to the error page and returns early, which skips both the
        /// feedback and the success page.
        /// </summary>
        private void InstallationSuccess(object sender, ExecuteCompleteEventArgs e)
        {
            InstallationEngine.Log(LogLevel.Standard, $"installation success.");
            InstallationEngine.Log(LogLevel.Standard, $"check value of _installEngine.CurrentAction...");

            // This switch only logs the action name and changes no state.
            switch (_installationEngine.CurrentAction)
            {
                case LaunchAction.Unknown:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Unknown");
                    break;
                case LaunchAction.Help:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Help");
                    break;
                case LaunchAction.Layout:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Layout");
                    break;
                case LaunchAction.Install:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Install");
                    break;
                case LaunchAction.Uninstall:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Uninstall");
                    break;
                case LaunchAction.Repair:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Repair");
                    break;
                case LaunchAction.Modify:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.Modify");
                    break;
                case LaunchAction.UpdateReplace:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.UpdateReplace");
                    break;
                case LaunchAction.UpdateReplaceEmbedded:
                    InstallationEngine.Log(LogLevel.Standard, $"LaunchAction.UpdateReplaceEmbedded");
                    break;
                case LaunchAction.Cache:
                    InstallationEngine.Log(LogLevel.Standard, "LaunchAction.Cache");
                    break;
                default:
                    InstallationEngine.Log(LogLevel.Standard, "default");
                    break;
            }

            // A download-only run installs nothing, so no serial is written in that case.
            if (!_installationEngine.IsDownloadOnly)
            {
                WriteParallelFairuse();
            }

            // The && operator short-circuits, so the after-install hook runs only for Install. The
            // page comes from the main window and gets its header key before it is shown.
            if (_installationEngine.CurrentAction == LaunchAction.Install && _mainWindow.ExecuteAfterInstallAction() == 26001)
            {
                FinishPageBase page = _mainWindow.InstallationErrorPage;
                page.SetMessageKey("NewLicenseErrorHeader");
                _mainWindow.SetPage(page);
                return;
            }

            // Exceptions from the repair hook are not caught here, unlike those from the uninstall
            // hook below.
            if (_installationEngine.CurrentAction == LaunchAction.Repair)
            {
                _mainWindow.ExecuteAfterRepairAction();
            }

            if (_installationEngine.CurrentAction == LaunchAction.Uninstall)
            {
                // A failing uninstall hook is only logged, so the success page is still shown.
                try
                {
                    InstallationEngine.Log(LogLevel.Standard, "call executeafteruninstallaction");
                    _mainWindow.ExecuteAfterUninstallAction();
                }
                catch (Exception ex)
                {
                    InstallationEngine.Log(LogLevel.Error, "call executeafteruninstallaction failed: " + ex.Message);
                }
            }

            InstallationEngine.Log(LogLevel.Standard, "Sending feedback allowed? " + _settings.SendFeedback);

            if (_settings.SendFeedback) _installationEngine.SendFeedback();


            InstallationEngine.Log(LogLevel.Standard, $"set installation success page for action {_installationEngine.CurrentAction}");
            // The current action is passed so the state machine can choose the page that matches
            // the completed operation.
            _stateMachine.SetInstallationSuccessPage(_installationEngine.CurrentAction);

        }

        /// <summary>
        /// Writes only when the user supplied a new serial number (non-empty
        /// NewFairuseSerialNumber); otherwise it does nothing. Any exception, including one from
        /// FairuseWriter, is logged and swallowed so the success or save-license flow continues. It
        /// is called from InstallationSuccess and from OnSaveLicenseExecuted.
        /// </summary>
        private void WriteParallelFairuse()
        {
            InstallationEngine.Log(LogLevel.Standard, "Writing new FairuseXmlFile...");

            try
            {
                string sn = _settings.NewFairuseSerialNumber;

                // if user entered a new serialnumber -> write it into the fairuse file
                if (!string.IsNullOrEmpty(sn))
                {
                    InstallationEngine.Log(LogLevel.Standard, "Try to write serial to FairuseXmlFile...");

                    FairuseWriter writer = new FairuseWriter();

                    writer.Write(_settings.DataPath, _settings.VariableYear, sn, _settings.WixBundleShortVersion, _settings.WixBundleName);
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "Unable to write the new FairuseXmlFile.");
                InstallationEngine.Log(LogLevel.Standard, ex.Message);
            }
        }

        /// <summary>
        /// Also called directly by the command handlers when a before-action hook returns non-zero;
        /// the hook's code then arrives as e.Status. For example, if ExecuteBeforeInstallAction
        /// returns 5, the error page receives status 5 and the engine is never started. Feedback is
        /// sent before the hook and the page switch.
        /// </summary>
        private void InstallationError(object sender, ExecuteCompleteEventArgs e)
        {
            _bootstrapperApp.Engine.Log(LogLevel.Standard, $"installation error event handler");

            if (_settings.SendFeedback)
            {
                _bootstrapperApp.Engine.Log(LogLevel.Standard, $"try to send feedback");
                _installationEngine.SendFeedback();
            }

            // Only an Install failure triggers the main window's error hook; its exceptions are
            // logged so the error page is still set.
            if (_installationEngine.CurrentAction == LaunchAction.Install)
            {
                try
                {
                    InstallationEngine.Log(LogLevel.Standard, "call ExecuteIfInstallationError");
                    _mainWindow.ExecuteIfInstallationError();
                }
                catch (Exception ex)
                {
                    InstallationEngine.Log(LogLevel.Error, "call ExecuteIfInstallationError failed: " + ex.Message);
                }
            }


            _bootstrapperApp.Engine.Log(LogLevel.Standard, $"before call to state machine");
            // The engine's last error message goes along with the status so the page can show it.
            _stateMachine.SetInstallationErrorPage(e.Status, _bootstrapperApp, _installationEngine.LastErrorMessage);
            _bootstrapperApp.Engine.Log(LogLevel.Standard, $"after call to state machine");
        }

        private void InstallationCanceled(object sender, ExecuteCompleteEventArgs e)
        {
            // Cancel uses the overload that takes the current action rather than the bootstrapper
            // application and the engine's error message.
            _stateMachine.SetInstallationErrorPage(1602/* USER CANCELLED */, _installationEngine.CurrentAction);
        }

        #endregion

        #region CommandHandling

        private void OnNextExecuted(object parameter)
        {
            // Reads the keyboard at click time, so holding either Ctrl key while pressing Next
            // turns the layout installation on. Every Next without Ctrl resets the flag to false.
            _settings.StartLayoutInstallation = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            _stateMachine.SetNextPage();
        }

        private void OnPreviousExecuted(object parameter)
        {
            _stateMachine.SetPreviousPage();
        }

        /// <summary>
        /// Stops early without effect when the page fails validation. The download page uses
        /// LaunchAction.Layout. The feedback mode is the enum name "Download". Variables are set
        /// before the download starts.
        /// </summary>
        private void OnDownloadExecuted(object parameter)
        {
            if (_stateMachine.ValidatePage())
            {
                _stateMachine.SetDownloadPage(LaunchAction.Layout);
                _installationEngine.SetInstallModeForFeedback(InstallationBehavior.Download.ToString());
                InstallationEngine.SetVariables(_settings.Variables);
                _installationEngine.StartDownload();
            }
        }

        private void OnInstallExecuted(object parameter)
        {
            if (_stateMachine.ValidatePage())
            {
                // The installation page is shown before the hook runs. If the hook fails,
                // InstallationError then replaces it with the error page.
                _stateMachine.SetInstallationPage(LaunchAction.Install);

                InstallationEngine.SetVariables(_settings.Variables);

                int executeBeforeInstallActionReturn = _mainWindow.ExecuteBeforeInstallAction();
                // A non-zero hook result is treated as an installation error, and
                // StartInstallation is never called.
                if (executeBeforeInstallActionReturn != 0)
                {
                    InstallationError(this, new ExecuteCompleteEventArgs(executeBeforeInstallActionReturn));
                    return;
                }

                _installationEngine.StartInstallation();
            }
        }

        /// <summary>
        /// A hook result of 1 switches the confirmation text to the server variant; any other value
        /// keeps the normal text. Uninstall starts only when ShowMessageBox returns true. This path
        /// neither validates the page nor sets variables.
        /// </summary>
        private void OnUninstallExecuted(object parameter)
        {
            var messageBoxTextKey = "UninstallDialog";
            if (_mainWindow.ExecuteBeforeUninstallAction() == 1)
            {
                messageBoxTextKey = "UninstallServerDialog";
            }
            if (_mainWindow.ShowMessageBox("Warning", messageBoxTextKey, "Yes", "No"))
            {
                _stateMachine.SetInstallationPage(LaunchAction.Uninstall);
                _installationEngine.StartUninstall();
            }
        }

        /// <summary>
        /// Unlike Install, Repair runs without page validation, but it follows the same page,
        /// variables, hook and start order. A non-zero hook result goes to InstallationError
        /// instead of starting the repair.
        /// </summary>
        private void OnRepairExecuted(object parameter)
        {
            _stateMachine.SetInstallationPage(LaunchAction.Repair);

            InstallationEngine.SetVariables(_settings.Variables);

            int executeBeforeRepairActionReturn = _mainWindow.ExecuteBeforeRepairAction();
            if (executeBeforeRepairActionReturn != 0)
            {
                InstallationError(this, new ExecuteCompleteEventArgs(executeBeforeRepairActionReturn));
                return;
            }

            _installationEngine.StartRepair();
        }

        private void OnCancelInstallationExecuted(object parameter)
        {
            // Only forwards the request; the result page is set when the engine raises its cancel
            // event.
            _installationEngine.Cancel();
        }

        private void OnFinishExecuted(object parameter)
        {
            _mainWindow.Finish();
        }

        /// <summary>
        /// Starts the configured application only when StartApplication is set and the engine
        /// reports an install. The file must exist and have a directory, which becomes the working
        /// directory. Null arguments are passed as an empty string. Any exception is logged, and
        /// Finish runs in every case.
        /// </summary>
        private void OnFinishAndStartAppExecutedLannetra(object parameter)
        {
            try
            {
                InstallationEngine.Log(LogLevel.Standard, "Start application? " + _settings.StartApplication + "; IsInstall? " + _installationEngine.IsInstall);
                if (_settings.StartApplication && _installationEngine.IsInstall)
                {
                    // This only formats the log line. For example, arguments "-silent" give ",
                    // args: '-silent'", while blank arguments add nothing.
                    var arguments = (!string.IsNullOrWhiteSpace(_settings.StartApplicationArguments)) ? ", args: '" + _settings.StartApplicationArguments + "'" : string.Empty;
                    InstallationEngine.Log(LogLevel.Standard, "Start of application requested. File: '" + _settings.StartApplicationFile + "'" + arguments);
                    // FileInfo throws for a null or empty path; the catch below logs that and
                    // still finishes.
                    var startApplicationFileInfo = new System.IO.FileInfo(_settings.StartApplicationFile);

                    if (startApplicationFileInfo.Exists && startApplicationFileInfo.DirectoryName != null)
                    {
                        Engine.ShellUtility.ExecuteProcessUnElevated(startApplicationFileInfo.FullName, _settings.StartApplicationArguments ?? string.Empty,
                            startApplicationFileInfo.DirectoryName);
                    }
                    else
                    {
                        if (!startApplicationFileInfo.Exists)
                        {
                            InstallationEngine.Log(LogLevel.Standard, $"File {_settings.StartApplicationFile} seems not to exist");
                        }
                        if (startApplicationFileInfo.DirectoryName == null)
                        {
                            InstallationEngine.Log(LogLevel.Standard, "No working directoryName given to start iDesk");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _bootstrapperApp.Engine.Log(LogLevel.Error, "Error starting application: " + ex.Message);
            }

            _mainWindow.Finish();
        }

        /// <summary>
        /// Same flow as the Lannetra variant, except that no arguments are ever passed to the
        /// started file.
        /// </summary>
        private void OnFinishAndStartAppExecutedTallatix(object parameter)
        {
            // Any exception while checking or starting the file is logged, and Finish still runs
            // after the try block.
            try
            {
                InstallationEngine.Log(LogLevel.Standard, "Start application? " + _settings.StartApplication + "; IsInstall? " + _installationEngine.IsInstall);

                if (_settings.StartApplication && _installationEngine.IsInstall)
                {
                    InstallationEngine.Log(LogLevel.Standard, $"Start of application requested File: '{_settings.StartApplicationFile}'");
                    var startApplicationFileInfo = new System.IO.FileInfo(_settings.StartApplicationFile);

                    if (startApplicationFileInfo.Exists && startApplicationFileInfo.DirectoryName != null)
                    {
                        Engine.ShellUtility.ExecuteProcessUnElevated(startApplicationFileInfo.FullName, string.Empty, startApplicationFileInfo.DirectoryName);
                    }
                    else
                    {
                        if (!startApplicationFileInfo.Exists)
                        {
                            InstallationEngine.Log(LogLevel.Standard, $"File {_settings.StartApplicationFile} seems not to exist");
                        }
                        if (startApplicationFileInfo.DirectoryName == null)
                        {
                            InstallationEngine.Log(LogLevel.Standard, "No directoryName");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _bootstrapperApp.Engine.Log(LogLevel.Error, "Error starting application: " + ex.Message);
            }

            _mainWindow.Finish();
        }

        /// <summary>
        /// Runs as a Repair: it shows the Repair installation page and calls StartRepair. The
        /// before-install hook is called with false. A non-zero hook result goes to
        /// InstallationError, as Install does.
        /// </summary>
        private void OnUpgradeToMultiuserExecuted(object obj)
        {
            if (_stateMachine.ValidatePage())
            {
                _stateMachine.SetInstallationPage(LaunchAction.Repair);

                InstallationEngine.SetVariables(_settings.Variables);

                int executeBeforeInstallActionReturn = _mainWindow.ExecuteBeforeInstallAction(false);
                if (executeBeforeInstallActionReturn != 0)
                {
                    InstallationError(this, new ExecuteCompleteEventArgs(executeBeforeInstallActionReturn));
                    return;
                }


                _installationEngine.StartRepair();
            }
        }

        /// <summary>
        /// The fairuse file is written before SaveLicense and whatever SaveLicense returns. The
        /// result picks the success or error page, each with its license header key.
        /// </summary>
        private void OnSaveLicenseExecuted(object obj)
        {
            WriteParallelFairuse();

            if (_mainWindow.SaveLicense())
            {
                FinishPageBase page = _mainWindow.InstallationSuccessPage;
                page.SetMessageKey("NewLicenseSuccessHeader");
                _mainWindow.SetPage(page);
            }
            else
            {
                FinishPageBase page = _mainWindow.InstallationErrorPage;
                page.SetMessageKey("NewLicenseErrorHeader");
                _mainWindow.SetPage(page);
            }
        }

        /// <summary>
        /// Runs without page validation and without setting variables. It shows the download page
        /// for UpdateReplace before the engine starts the update.
        /// </summary>
        private void OnUpdateExecuted(object obj)
        {
            _stateMachine.SetDownloadPage(LaunchAction.UpdateReplace);
            _installationEngine.StartUpdate();
        }


        #endregion

        #region Binding

        /// <summary>
        /// Lets pages rebind the main window's Enter key to a command of their choice.
        /// </summary>
        public void SetEnterInputBindingMainWindow(ICommand command)
        {
            _mainWindow.SetEnterInputBinding(command);
        }

        /// <summary>
        /// Lets pages rebind the main window's Backspace key to a command of their choice.
        /// </summary>
        public void SetBackspaceInputBindingMainWindow(ICommand command)
        {
            _mainWindow.SetBackspaceInputBinding(command);
        }

        #endregion
    }
}
