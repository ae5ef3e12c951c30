/*
 * Builds the maintenance page for an installed product, where the user picks repair, uninstall or,
 * in some cases, upgrade with radio buttons. The checked button decides which view-model command
 * the right (Continue) button runs. The constructor decides whether the upgrade option is visible
 * and wires the Checked handlers. It leaves Continue disabled, so nothing proceeds until an option
 * is checked. Initialize later adds a Back button only when the state machine reports an earlier
 * page. HasToBeShown and Validate always return true, so this page is never skipped or blocked.
 */
using System.Windows.Input;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// This page is shown when the software is already installed and no business logic is found.
    /// It offers a way for enduser to uninstall the software or to upgrade to a newer version.
    /// </summary>
    public partial class MaintenancePage
    {
        #region Fields
        /// <summary>
        /// Read once in the constructor: a Client bundle never offers the upgrade option.
        /// </summary>
        private readonly Engine.BundleTag _bundleTag;
        #endregion

        #region Properties
        /// <summary>
        /// Set once in the constructor and not recomputed if the SINGLEPLACE setting changes later.
        /// </summary>
        public bool ShowUpgradeRadioButton { get; private set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Repair, uninstall, and the upgrade of a single place installation to multi place, which
        /// the next page (SingleToMultiUpgradePage) carries out.
        /// </summary>
        public MaintenancePage(Common.ViewModel viewModel, Common.InstallationModel installationModel, Engine.Settings settings, Common.StateMachine stateMachine, Engine.BundleTag bundleTag)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            _bundleTag = bundleTag;
            InitializeComponent();

            // A null value here is caught by the null check below and hides the upgrade option.
            object singlePlace = settings.GetSettingValue(Common.HelperClass.GetEnumValue(Engine.SettingsVariable.SINGLEPLACE));
            // All three must hold: not a Client bundle, mode selection enabled in the bootstrapper
            // configuration, and single place enabled. Comparing string forms lets a stored int
            // and a stored string of the same digits both match SinglePlace.Enabled.
            ShowUpgradeRadioButton = _bundleTag != Engine.BundleTag.Client
                && Common.ConfigurationManager.BootstrapperConfiguration.Instance.ModeSelectionEnabled
                && singlePlace != null && singlePlace.ToString() == ((int)Common.SinglePlace.Enabled).ToString();

            UpgradeRadioButton.Content = StringResource["MaintenanceUpgrade"];
            RepairRadioButton.Content = StringResource["MaintenanceRepair"];
            UninstallRadioButton.Content = StringResource["MaintenanceUninstall"];
            // Collapsed rather than Hidden, so a hidden upgrade option takes no layout space.
            UpgradeRadioButton.Visibility = ShowUpgradeRadioButton ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            UpgradeRadioButton.Checked += UpgradeRadioButton_Checked;
            RepairRadioButton.Checked += RepairRadioButton_Checked;
            UninstallRadioButton.Checked += UninstallRadioButton_Checked;

            // Back starts hidden until Initialize finds a previous page. Continue is visible but
            // disabled until a Checked handler assigns it a command.
            LeftButtonVisible = System.Windows.Visibility.Hidden;
            LeftButtonEnabled = false;
            RightButtonVisible = System.Windows.Visibility.Visible;
            RightButtonEnabled = false;
            RightButtonText = StringResource["Continue"];

            FooterControl.InstallationHints.InstallationHintsTextBlock = Common.HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock,
                StringResource["InstallationsHinweise"], Settings, StringResource, Common.HelperClass.HyperlinkRequestNavigate, 20);
            // Clears text decorations on the first inline of the hint text only.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            SetPageName("MaintenanceHeader");
        }
        #endregion

        #region Initialization
        public override void Initialize()
        {
            // Only the Back button is set up here. The right button keeps the state from the
            // constructor and the Checked handlers.
            if (StateMachine.HasPreviousPage(this))
            {
                LeftButtonVisible = System.Windows.Visibility.Visible;
                LeftButtonEnabled = true;
                LeftButtonText = StringResource["Back"];
                LeftButtonCommand = ViewModel.PreviousCommand;
            }

            base.Initialize();
        }

        #endregion

        #region Overriden methods
        /// <summary>
        /// Show Page always as this is the maintainance page
        /// </summary>
        /// <param name="settings">installation settings</param>
        /// <returns>true</returns>
        public override bool HasToBeShown(Engine.Settings settings)
        {
            return true;
        }

        /// <summary>
        /// This page has no content, so the page is always valid
        /// </summary>
        /// <returns>true</returns>
        public override bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public override void OnValidationFailed()
        {
        }

        /// <summary>
        /// Nothing to do
        /// </summary>
        /// <param name="action"></param>
        public override void SetActionSpecificText(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
        }
        #endregion
        #region Event handler

        private void UninstallBoxMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the mouse event handled so it stops routing, then starts uninstall at once
            // with the sender as command parameter, without going through a radio button and
            // Continue.
            e.Handled = true;
            ViewModel.UninstallCommand.Execute(sender);
        }

        private void UpgradeRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Upgrade only advances to the next page. Each Checked handler overwrites the previous
            // command, so the last checked option decides what Continue does.
            RightButtonCommand = ViewModel.NextCommand;
            RightButtonEnabled = true;
        }

        private void UninstallRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RightButtonCommand = ViewModel.UninstallCommand;
            RightButtonEnabled = true;
        }

        private void RepairRadioButton_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            RightButtonCommand = ViewModel.RepairCommand;
            RightButtonEnabled = true;
        }

        #endregion
        #region Private methods

        private void SetPageName(string nameKey)
        {
            // Invoke runs the update synchronously on the page's dispatcher thread and returns
            // once the text is set.
            Dispatcher.Invoke(() => { PageName.PageNameText.Text = StringResource[nameKey]; });
        }

        #endregion

    }
}
