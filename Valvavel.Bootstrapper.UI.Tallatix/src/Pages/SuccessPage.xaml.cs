/*
 * Shows the final success screen after an install, uninstall or layout run. It sets the header and
 * message for the action and decides whether to offer starting the installed application.
 * CanStartProgram starts from the bootstrapper configuration, and SetCanStartProgram only ever
 * lowers it. That method runs on every visibility change and whenever the engine reports a Restart
 * change; it then copies the checkbox state into Settings.StartApplication. When the page appears
 * it loads the layout directory into DownloadPath. When the page is hidden after a layout, it
 * opens that folder in Explorer if the original user can open it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class SuccessPage : FinishPageBase
    {
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value does not
        /// change.
        /// </summary>
        private Boolean _canStartProgram;
        public Boolean CanStartProgram
        {
            get { return this._canStartProgram; }
            set
            {
                this._canStartProgram = value;
                this.OnPropertyChanged("CanStartProgram");
            }
        }
        /// <summary>
        /// Set to true only by SetActionSpecificText for a Layout action and never reset here. The
        /// hide handler reads it to decide whether to open the download folder.
        /// </summary>
        private Boolean _isLayout;
        public Boolean IsLayout
        {
            get { return this._isLayout; }
            set
            {
                this._isLayout = value;
                this.OnPropertyChanged("IsLayout");
            }
        }

        private BundleTag _bundleTag;

        public SuccessPage(ViewModel viewModel, InstallationModel installationModel, Engine.Settings settings, StateMachine stateMachine, BundleTag bundleTag) : base(viewModel, installationModel, settings, stateMachine)
        {
            this._bundleTag = bundleTag;
            this.CanStartProgram = BootstrapperConfiguration.Instance.CanStartProgram; // Check Is also done on install/repair, will be turned off here if setup needs a reboot
            InitializeComponent();

            this.LeftButtonVisible = Visibility.Hidden;
            this.RightButtonVisible = Visibility.Visible;

            this.LeftButtonEnabled = false;
            this.RightButtonEnabled = true;

            this.RightButtonText = this.StringResource["SuccessFinish"];
            this.RightButtonCommand = this.ViewModel.FinishCommand;

            // Same footer hyperlink setup as the other pages. The TextDecorations reset below
            // depends on the new block having a first inline.
            this.FooterControl.InstallationHints.InstallationHintsTextBlock =
                HelperClass.ReplaceHyperlinks(this.FooterControl.InstallationHints.InstallationHintsTextBlock,
                this.StringResource["InstallationsHinweise"], this.Settings, this.StringResource,
                    HelperClass.HyperlinkRequestNavigate, 20);

            this.FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            SetPageName("SuccessPageName");

            // These two subscriptions are what call SetCanStartProgram: one on each show or hide,
            // and one on each change of the engine's Restart property.
            IsVisibleChanged += SuccessPageIsVisibleChanged;
            this.InstallationModel.InstallationEngine.PropertyChanged += InstallationEnginePropertyChanged;
        }

        void SetPageName(String nameKey)
        {
            Dispatcher.Invoke(() =>
            {
                PageName.PageNameText.Text = this.StringResource[nameKey];
            });
        }

        /// <summary>
        /// SetCanStartProgram runs on both transitions, so the start option is recomputed whenever
        /// the page appears or disappears.
        /// </summary>
        private void SuccessPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.SetCanStartProgram();
            if ((bool)e.NewValue)
            {
                // Filling DownloadPath on show is what lets the hide branch below find the folder
                // to open.
                SetDownloadPath();
                // Queued at ContextIdle, so it runs after higher-priority work such as layout and
                // rendering. With no focused element, nothing moves.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.First);
                    var keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                }));
            }
            else
            {
                try
                {
                    // All three checks must pass before Explorer opens. An empty or missing
                    // directory, or a non-layout run, opens nothing.
                    if (IsLayout && !string.IsNullOrEmpty(DownloadPath.Text) && Directory.Exists(DownloadPath.Text))
                    {
                        if (OriginalUser.CanOpenFolder(DownloadPath.Text))
                        {
                            Engine.InstallationEngine.Log(LogLevel.Verbose, "Original user can open path. Therefore open layout folder: " + DownloadPath.Text);
                            System.Diagnostics.Process.Start("explorer.exe", DownloadPath.Text);
                        }
                        else
                        {
                            Engine.InstallationEngine.Log(LogLevel.Verbose, "Original user can NOT open path.");
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the check or in starting Explorer is only logged, so hiding
                    // the page never throws from here.
                    Engine.InstallationEngine.Log(LogLevel.Error, ex.Message + "\nStack:\n" + ex.StackTrace);
                }
            }
        }

        private void SetDownloadPath()
        {
            try
            {
                // Reads the engine variable WixBundleLayoutDirectory. A null result leaves
                // DownloadPath unchanged, and any exception is logged with the previous text kept.
                object cachePathFromBootstrapper = InstallationEngine.GetVariable("WixBundleLayoutDirectory");

                if (cachePathFromBootstrapper != null)
                {
                    DownloadPath.Text = cachePathFromBootstrapper.ToString();
                }
            }
            catch (Exception ex)
            {
                Engine.InstallationEngine.Log(LogLevel.Error, ex.Message + "\nStack:\n" + ex.StackTrace);
            }
        }

        public override bool HasToBeShown(Engine.Settings settings)
        {
            return true;
        }

        public override bool Validate()
        {
            return true;
        }

        public override void OnValidationFailed()
        {
            
        }

        /// <summary>
        /// Example: Layout sets the header to DownloadSuccessHeader and the message to
        /// DownloadSuccessMessage, and sets IsLayout to true. Uninstall sets only a header key.
        /// Every other action, including Install, uses the SetupSuccess keys.
        /// </summary>
        public override void SetActionSpecificText(LaunchAction action)
        {
            Dispatcher.Invoke(() =>
            {
                String headerKey;
                var messageKey = string.Empty;
                switch (action)
                {
                    case LaunchAction.Layout:
                        headerKey = "DownloadSuccessHeader";
                        messageKey = "DownloadSuccessMessage";
                        IsLayout = true;
                        break;
                    case LaunchAction.Uninstall:
                        headerKey = "UninstallSuccessHeader";
                        break;
                    default:
                        headerKey = "SetupSuccessHeader";
                        messageKey = "SetupSuccessMessage";
                        break;
                }
                
                // If the header key is missing, the header keeps its existing text. A missing
                // message key instead clears the message.
                if (StringResource.ContainsKey(headerKey))
                {
                    Header.Text = StringResource[headerKey];
                }

                Message.Text = StringResource.ContainsKey(messageKey) ? StringResource[messageKey] : string.Empty;
            });
        }

        /// <summary>
        /// Unlike SetActionSpecificText, this looks up the key without a ContainsKey check.
        /// </summary>
        public override void SetMessageKey(String messageKey)
        {
            Dispatcher.Invoke(() =>
            {
                Message.Text = StringResource[messageKey];
            });
        }

        public override void SetMessage(String message)
        {
            Dispatcher.Invoke(() =>
            {
                Message.Text = message;
            });
        }
        
        /// <summary>
        /// Error codes and information text are not displayed on this page, so these overrides do
        /// nothing.
        /// </summary>
        public override void SetErrorMessage(Int32 errorCode)
        { }

        public override void SetErrorMessage(Int32 errorCode, LaunchAction action)
        { }

        public override void SetInformation(string message)
        {
        }

        /// <summary>
        /// GetValueOrDefault(false) treats an indeterminate checkbox as unchecked.
        /// </summary>
        private void StartAppCheckBoxOnClick(object sender, RoutedEventArgs e)
        {
            this.Settings.StartApplication = StartAppCheckBox.IsChecked.GetValueOrDefault(false);
        }

        /// <summary>
        /// Any action other than Install, a pending engine restart, a reboot reported by
        /// SystemCheck, or an exception sets the flag to false. Otherwise the configured value
        /// stays, since the last branch only logs. Example: Repair gives false, and Install with no
        /// restart keeps the configuration value.
        /// </summary>
        private void SetCanStartProgram()
        {
            try
            {
                if (this.InstallationModel.InstallationEngine.CurrentAction != LaunchAction.Install)
                {
                    this.CanStartProgram = false;
                    Valvavel.Bootstrapper.Engine.InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Option for starting app is not gonna displayed");
                }
                else if (this.InstallationModel.InstallationEngine.Restart || SystemCheck.IsRebootPending())
                {
                    this.CanStartProgram = false;
                    Valvavel.Bootstrapper.Engine.InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Restart required so option for starting app is not gonna displayed");
                }
                else
                {
                    // Do not set to "true" based on reboot-detection as the App might be installed in the future not on this ole' PC
                    Valvavel.Bootstrapper.Engine.InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Set CanStartProgramm to true.");
                }
            }
            catch (Exception ex)
            {
                Engine.InstallationEngine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, ex.Message);
                this.CanStartProgram = false;
            }

            // BeginInvoke reads the checkbox on the UI thread, because this method can also run
            // from the engine's PropertyChanged event. Settings.StartApplication is therefore
            // updated after this method returns, and only to true when the box is checked and
            // starting is allowed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Settings.StartApplication = this.StartAppCheckBox.IsChecked.GetValueOrDefault(false) && this.CanStartProgram;
            }));
        }

        private void InstallationEnginePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Restart changes trigger a recheck, because that is the only engine property
            // SetCanStartProgram reads for its decision.
            if (e.PropertyName == "Restart")
            {
                this.SetCanStartProgram();
            }
        }
    }
}
