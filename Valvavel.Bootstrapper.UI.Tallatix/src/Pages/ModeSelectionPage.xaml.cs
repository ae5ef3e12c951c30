using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.Controls;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using System.Windows.Controls;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// This page is shown on first installation,if the corresponding bundle tag was set.
    /// It is used to distinguish between singleplace ond multiplace mode. Furthermore,
    /// it is used to switch between both modes.
    /// </summary>
    public partial class ModeSelectionPage
    {
        #region Field
        bool _singleplaceSelected;
            private readonly BundleTag _bundleTag;
            private readonly InstallationBehavior _installationBehavior;
            private bool _dbLocateMessageShown = false;

        #endregion
        #region Properties
        /// <summary>
        /// get or sets wheather single place is selected or not
        /// </summary>
        public bool SinglePlaceSelected
        {
            get
            {
                return _singleplaceSelected;
            }
            set
            {
                _singleplaceSelected = value;
                OnPropertyChanged(nameof(SinglePlaceSelected));

            }
        }
        /// <summary>
        /// opposite to SinglePlaceSelected. Used for binding
        /// </summary>
        public bool MultiPlaceSelected
        {
            // Both properties share one field, so setting either changes the other; the binding
            // for the opposite property gets no change notification.
            get { return !_singleplaceSelected; }
            set
            {
                _singleplaceSelected = !value;
                OnPropertyChanged(nameof(MultiPlaceSelected));
            }
        }

        private bool _isMultiplaceEnabled = true;
        /// <summary>
        /// activate or deacitave Multiplace Option
        /// </summary>
        public bool IsMultiplaceEnabled
        {
            get
            {
                return _isMultiplaceEnabled;
            }
            set
            {
                _isMultiplaceEnabled = value;
                OnPropertyChanged(nameof(IsMultiplaceEnabled));
            }
        }

            private bool _isServerOnlyEnabled = true;

            /// <summary>
            /// activate or deacitave Server Only Option
            /// </summary>
            public bool IsServerOnlyEnabled
            {
                get
                {
                    return _isServerOnlyEnabled;
                }
                set
                {
                    _isServerOnlyEnabled = value;
                    OnPropertyChanged(nameof(IsServerOnlyEnabled));
                }
            }
            #endregion
        #region Constructor
            public ModeSelectionPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, BundleTag bundleTag, InstallationBehavior installationBehavior)
                : base(viewModel, installationModel, settings, stateMachine)
            {
                _bundleTag = bundleTag;
                _installationBehavior = installationBehavior;

                InitializeComponent();

                // Starting unselected means multiplace is the default mode, since
                // MultiPlaceSelected is the inverse of this flag.
                SinglePlaceSelected = false;

                IsVisibleChanged += ModeSelectionPageIsVisibleChanged;


                // The footer text block is replaced, not edited, so the underline is cleared on
                // the new instance afterwards.
                FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(
                    FooterControl.InstallationHints.InstallationHintsTextBlock,
                    StringResource[StringResourceKeys.InstallationsHinweise], Settings, StringResource,
                    HelperClass.HyperlinkRequestNavigate);
                // FirstInline is null for an empty text block, so this relies on the hints text
                // producing at least one inline.
                FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
                SetPageName(StringResourceKeys.InstallModeHeader);
            }

            #endregion
            #region overriden methods
            public override void Initialize()
            {
                // Without a state machine the buttons keep their base class state.
                if (StateMachine != null)
                {
                    // check if page has previous and/or next page. Page implementaions don't like to know about its posistion in the "queue".

                    if (StateMachine.HasPreviousPage(this))
                    {
                        LeftButtonVisible = Visibility.Visible;
                        LeftButtonEnabled = true;
                        LeftButtonText = StringResource["Back"];
                        LeftButtonCommand = ViewModel.PreviousCommand;
                    }
                    else
                    {
                        LeftButtonVisible = Visibility.Hidden;
                        LeftButtonEnabled = false;
                    }

                    if (StateMachine.HasNextPage(this))
                    {
                        RightButtonVisible = Visibility.Visible;
                        RightButtonEnabled = true;
                        RightButtonText = StringResource["Continue"];
                        RightButtonCommand = ViewModel.NextCommand;
                    }
                    else
                    {
                        // On the last page the right button installs directly instead of moving
                        // on.
                        RightButtonVisible = Visibility.Visible;
                        RightButtonEnabled = true;
                        RightButtonText = StringResource["Install"];
                        RightButtonCommand = ViewModel.InstallCommand;
                    } 
                }
            }

            /// <summary>
            /// ModeSelectionPage has to be show if it was activated in the config and the installation is not a reinstallation of same software version
            /// or a downgrade of software version. 
            /// </summary>
            /// <param name="settings"></param>
            /// <returns></returns>
            public override bool HasToBeShown(Settings settings)
            {
                // The page is skipped when mode selection is disabled in the configuration, or for
                // any maintenance-type tag or behaviour, so it only appears for a fresh install.
                if (!BootstrapperConfiguration.Instance.ModeSelectionEnabled
                    || _bundleTag == BundleTag.Uninstall
                    || _bundleTag == BundleTag.Upgrade
                    || _bundleTag == BundleTag.Upgradecheck
                    || _bundleTag == BundleTag.Svnupdate
                    || _bundleTag == BundleTag.Repair
                    || _installationBehavior == InstallationBehavior.Repair
                    || _installationBehavior == InstallationBehavior.Uninstall
                    || _installationBehavior == InstallationBehavior.Update)
                    return false;
                
                return true;
            }

            /// <summary>
            /// Nothing to check. Page is always valid because it has no content to verify.
            /// </summary>
            /// <returns></returns>
            public override bool Validate()
            {
                return true;
            }

            /// <summary>
            /// nothing to do
            /// </summary>
            public override void OnValidationFailed()
            {
            }

            /// <summary>
            /// nothing to do
            /// </summary>
            /// <param name="action"></param>
            public override void SetActionSpecificText(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
            {
            }
        #endregion
        #region Private  methods

            /// <summary>
            /// Stores the selected installation mode in the settings. When the page becomes visible,
            /// the database is checked and the focus is moved to the first element.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            void ModeSelectionPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
            // The database check and defaults run only when the page appears; the settings below
            // are written on both show and hide, so leaving the page also stores the current
            // choice.
            if(IsVisible)
            {
                    // This runs before the settings are written so a forced switch to singleplace
                    // is stored.
                    CheckDBLocate();
    
                    IsServerOnlyEnabled = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.BootstrapperConfiguration.Instance.InstallServerOnlyEnabled;

                     // Checking AutoSetup raises RadioButton_OnChecked, which selects multiplace
                     // while the page is visible.
                     AutoSetup.IsChecked = true;
            }

            // Example: SinglePlaceSelected true stores SinglePlace.Enabled as an int.
                Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.SINGLEPLACE), SinglePlaceSelected ? (int)SinglePlace.Enabled : (int)SinglePlace.Disabled);

                // MW_INST_DONE is reset to No every time the visibility changes.
                Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.MW_INST_DONE), (int) YesNo.No);

                //Bei MultiplaceDatenbank muss Default sein:
                if (SinglePlaceSelected)
                {
                    Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.USE_SINGLEPLACE_MESSAGEDB), 1);
                }
                else
                {
                    // In multiplace mode both S2M_ACTIVATE and USE_SINGLEPLACE_MESSAGEDB are set
                    // to 1.
                    int nNewSinglePlaceValue = 1;

                    Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.S2M_ACTIVATE), nNewSinglePlaceValue);
                    Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.USE_SINGLEPLACE_MESSAGEDB), nNewSinglePlaceValue);

                    //Network Username setzen
                    BootstrapperConfiguration.Instance.NetworkUser = AutoSetup.IsChecked.GetValueOrDefault(false) ? 0 : -1; //nur wenn AutoSetup ausgewählt ist, dann userid setzen
                }

                
                if ((bool)e.NewValue)
                {
                    // ContextIdle delays the focus move until layout and rendering have finished,
                    // so the page's elements can take focus.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,(Action)(() =>
                    {
                        var tRequest = new TraversalRequest(FocusNavigationDirection.First);
                        (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                    }));
                }
            }
            /// <summary>
            /// Checks Database and disables multiplace mode if database is used by a singleplace installation
            /// </summary>
            private void CheckDBLocate()
            {
                // The check only has effect once the helper is initialized; a positive result
                // disables multiplace and forces singleplace.
                if (DBLocateHelper.Instance.Initialized && DBLocateHelper.Instance.CheckResult)
                {
                    IsMultiplaceEnabled = false;
                    SinglePlaceSelected = true;

                    // The flag makes the message appear at most once per page instance, even
                    // though the check repeats on every show.
                    if (!_dbLocateMessageShown)
                    {
                        var message = new Common.Controls.MessageBox(InstallationModel, StringResourceKeys.Remark, StringResourceKeys.MultiplaceDisabledTooltip, false);
                        message.ReplaceVariableInMessage(StringResourceKeys.Servername, DBLocateHelper.Instance.MachineName);
                        message.Show();
                        _dbLocateMessageShown = true;
                    }

                }
            }
	

            private void SetPageName(string nameKey)
            {
                Dispatcher.Invoke(() => { PageName.PageNameText.Text = StringResource[nameKey]; });
            }


        /// <summary>
        /// Choosing a network rights option selects multiplace mode, but only while the option is
        /// visible, so changes made during setup or while hidden leave the mode alone.
        /// </summary>
        private void RadioButton_OnChecked(object sender, RoutedEventArgs e)
        {

            var rb = e.Source as UIElement;


            if (rb != null && rb.IsVisible)
            {
                MultiRadioButton.IsChecked = true;
            }
        }

        #endregion
    }
}
