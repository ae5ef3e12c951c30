/*
 * Abstract WPF main window for an installer bootstrapper. Its constructor builds a state machine,
 * view model and installation model around the given installation engine. It then works out a
 * display name and hands localized status texts to the engine. Subclasses supply the pages, the
 * message box and the before-install, before-uninstall and finish actions. The base adds default
 * hooks that return 0 and dims and disables the window through a fade-out rectangle. It also binds
 * Enter or Backspace to a command and shuts the dispatcher down when the window closes.
 */
using System;
using System.Windows;

namespace Valvavel.Bootstrapper.UI.Common.BaseClasses
{
    using Valvavel.Bootstrapper.Engine;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Shapes;

    public abstract class MainWindowBase : Window
    {
        private InstallationEngine _installationEngine;
        private readonly string _productName;
        private readonly string _displayName;
        private readonly Settings _settings;
        private readonly InstallationMode _mode;
        private ViewModel _viewModel;
        private InstallationModel _installationModel;
        private StateMachine _stateMachine;
        /// <summary>
        /// Static, so the close-on-X flag is shared by every window instance through the
        /// DirectlyCloseOnX property.
        /// </summary>
        private static bool _directlyCloseOnX;
        public abstract IList<PageBase> InstallationPages { get; }
        public abstract IList<PageBase> MaintenancePages { get; }
        public abstract PageBase InstallationProgressPage { get; }
        public abstract FinishPageBase InstallationSuccessPage { get; }
        public abstract FinishPageBase InstallationErrorPage { get; }
        public abstract PageBase DownloadProgressPage { get; }
        public abstract Rectangle FadeoutRectangle { get; }
        public abstract void SetPage(PageBase pageToShow);
        public abstract void Finish();
        public abstract bool ShowMessageBox(string titleIndex, string messageIndex, string okButtonText, string cancelButtonText);
        public abstract int ExecuteBeforeInstallAction();
        public abstract int ExecuteBeforeInstallAction(bool saveLicense);
        public abstract void ExecuteAfterUninstallAction();

        protected InstallationEngine InstallationEngine
        {
            get { return _installationEngine; }
            set { _installationEngine = value; }
        }

        protected ViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }

        protected InstallationModel InstallationModel
        {
            get { return _installationModel; }
            set { _installationModel = value; }
        }

        protected StateMachine StateMachine
        {
            get { return _stateMachine; }
            set { _stateMachine = value; }
        }

        protected InstallationMode Mode
        {
            get
            {
                return _mode;
            }

        }

        public string ProductName
        {
            get
            {
                return _productName;
            }

        }

        public string DisplayName
        {
            get
            {
                // Any exception from the prefix test or substring is logged and turned into an
                // empty display name.
                try
                { 
                    // Substring(8) drops the eight letters of the prefix and keeps its trailing
                    // space, so "Tallatix Shop" yields " Shop".
                    if (_displayName.StartsWith("Tallatix ", StringComparison.OrdinalIgnoreCase))
                    {
                        return _displayName.Substring(8);
                    }
                    return _displayName;
                }
                catch(Exception)
                {
                    InstallationEngine.Log(LogLevel.Standard, "Error while setting display name");
                    return string.Empty;
                }
            }
        }

        public Dictionary<string, string> StringResource
        {
            get
            {
                // Depends on InstallationModel, which only the constructor sets when an engine is
                // passed.
                return InstallationModel.StringResource;
            }
        }

        public bool DirectlyCloseOnX
        {
            get { return _directlyCloseOnX; }
            set { _directlyCloseOnX = value; }
        }

        protected MainWindowBase(InstallationEngine installationEngine, string productName, Settings settings, BootstrapperApplication bootstrapperApplication)
        {
            // With a null engine the whole setup is skipped, and every field keeps its default
            // value.
            if (installationEngine != null)
            {
                // Closes the engine's splash screen once the window has first loaded.
                this.Loaded += (sender, e) => bootstrapperApplication.Engine.CloseSplashScreen();
                // Closing the window stops the dispatcher, which ends the UI message loop.
                this.Closed += MainWindowClosed;
                InstallationEngine = installationEngine;
                _settings = settings;
                _mode = InstallationEngine.InstallationMode;

                // Order matters: the mode must be read first, ViewModel takes this StateMachine,
                // and InstallationModel must exist before StringResource is read below.
                StateMachine = new StateMachine(this, _mode, settings);
                ViewModel = new ViewModel(StateMachine, installationEngine, this, _settings, bootstrapperApplication);
                InstallationModel = new InstallationModel(InstallationEngine, settings);

                _productName = productName;
                // _productName is assigned just above so that this fallback reads a set value. A
                // null "DisplayName" variable falls back to the product name.
                _displayName = (InstallationEngine.GetVariable("DisplayName") != null) ? InstallationEngine.GetVariable("DisplayName").ToString() : ProductName;

                // A missing "Initializing", "Extracting" or "Downloading" key throws and stops the
                // remaining setters, while messages already set stay in place. "BeingConfigured"
                // is optional and defaults to an empty string.
                try
                {
                    InstallationEngine.SetInitializationMessage(StringResource["Initializing"]);
                    InstallationEngine.SetExtractingFilesMessage(StringResource["Extracting"]);
                    InstallationEngine.SetDownloadingMessage(StringResource["Downloading"]);
                    InstallationEngine.SetGetsInstalledMessage(StringResource.ContainsKey("BeingConfigured") ? StringResource["BeingConfigured"] : string.Empty);
                }
                catch (Exception)
                {
                    bootstrapperApplication.Engine.Log(LogLevel.Standard, "Error in determining localized strings");
                }
            }
        }

        public void DisableUI()
        {
            // Dispatcher.Invoke runs the change synchronously on the UI thread, so worker threads
            // can call this method.
            Dispatcher.Invoke(() => {
                FadeoutRectangle.Visibility = Visibility.Visible;
                IsEnabled = false;
                Focusable = false;
            });
        }

        public void EnableUI()
        {
            // Uses the timeout overload, which waits at most three seconds for the UI thread to
            // run the re-enable.
            Dispatcher.Invoke(new Action(() => {
                FadeoutRectangle.Visibility = Visibility.Hidden;
                IsEnabled = true;
                Focusable = true;
            }), TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Default hook returning 0. Derived windows override it to run their own step.
        /// </summary>
        public virtual int ExecuteBeforeRepairAction()
        {
            return 0;
        }

        public virtual int ExecuteBeforeUninstallAction()
        {
            return 0;
        }

        public virtual int ExecuteAfterInstallAction()
        {
            InstallationEngine.Log(LogLevel.Standard, "reached execute after install action in MainWindowBase.");
            // Forwards with saveLicense false, so overriding only the bool overload covers both
            // calls.
            return ExecuteAfterInstallAction(false);
        }

        public virtual int ExecuteAfterRepairAction()
        {
            InstallationEngine.Log(LogLevel.Standard, "reached execute after repair action in MainWindowBase.");
            return 0;
        }

        public virtual int ExecuteAfterInstallAction(bool saveLicense)
        {
            InstallationEngine.Log(LogLevel.Standard, "reached execute after install action with paramater in MainWindowBase.");
            return 0;
        }

        public virtual void ExecuteIfInstallationError()
        {
            InstallationEngine.Log(LogLevel.Standard, "reached execute if installation error in MainWindowBase.");
        }

        public virtual bool SaveLicense()
        {
            return true;
        }

        public void Shutdown()
        {
            // Stops the window's dispatcher from outside, the same step the Closed handler takes.
            Dispatcher.InvokeShutdown();
        }

        void MainWindowClosed(object sender, EventArgs e)
        {
            Dispatcher.InvokeShutdown();
        }

        public void SetEnterInputBinding(ICommand command)
        {
            // Clearing all bindings means the Enter and Backspace bindings replace each other, and
            // a null command just removes them.
            this.InputBindings.Clear();
            if (command != null)
            {
                this.InputBindings.Add(new InputBinding(command, new KeyGesture(Key.Return)));
            }
        }

        public void SetBackspaceInputBinding(ICommand command)
        {
            // Also clears any Enter binding, so only Backspace is bound after this call.
            this.InputBindings.Clear();
            if (command != null)
            {
                this.InputBindings.Add(new InputBinding(command, new KeyGesture(Key.Back)));
            }
        }
    }
}
