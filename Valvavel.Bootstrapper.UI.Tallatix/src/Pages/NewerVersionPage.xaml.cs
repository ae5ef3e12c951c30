/*
 * Builds the page shown when an update is available: it appears only for UpdateState.Update with a
 * bundle tag other than Uninstall. The UpdateCheckBox decides what Continue does. Checked maps to
 * UpdateCommand, while unchecked or indeterminate maps to NextCommand. Initialize reads the box
 * once, and UpdateCheckBoxClick keeps the command in step afterwards. Each time the page becomes
 * visible, keyboard focus is moved to the first element in tab order once the dispatcher is idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// This is the standard welcomepage. The welcome text in this page is different from the welcome page
    /// which is shown on first install.
    /// </summary>
    public partial class NewerVersionPage
    {
        #region Fields
        /// <summary>
        /// Used only by HasToBeShown, where an Uninstall tag hides the page.
        /// </summary>
        private BundleTag _bundleTag;
        #endregion
        #region Constructor
        public NewerVersionPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, BundleTag bundleTag)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            _bundleTag = bundleTag;

            InitializeComponent();

            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(
                FooterControl.InstallationHints.InstallationHintsTextBlock,
                StringResource[StringResourceKeys.InstallationsHinweise], Settings, StringResource,
                HelperClass.HyperlinkRequestNavigate);
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            SetPageName(StringResourceKeys.WelcomeHeader);
            IsVisibleChanged += OnIsVisibleChanged;
        }
        #endregion
        #region overriden methods
        public override void Initialize()
        {
            // Without a state machine, no button is configured at all.
            if (StateMachine != null)
            {
                if (StateMachine.HasPreviousPage(this))
                {
                    LeftButtonVisible = Visibility.Visible;
                    LeftButtonEnabled = true;
                    LeftButtonText = StringResource["Back"];
                    LeftButtonCommand = ViewModel.PreviousCommand;
                }
                else
                {
                    // Hidden rather than Collapsed, so the button keeps its layout space.
                    LeftButtonVisible = Visibility.Hidden;
                    LeftButtonEnabled = false;
                }

                RightButtonVisible = Visibility.Visible;
                RightButtonEnabled = true;
                RightButtonText = StringResource["Continue"];
                // The right button command follows the current state of the UpdateCheckBox;
                // UpdateCheckBoxClick switches it afterwards.
                RightButtonCommand = UpdateCheckBox.IsChecked.GetValueOrDefault(false)
                    ? ViewModel.UpdateCommand
                    : ViewModel.NextCommand;

            }
        }

        public override bool HasToBeShown(Settings settings)
        {
            // Both conditions are required: for example, an Update state under an Uninstall bundle
            // tag still returns false.
            if (InstallationModel.UpdateState == UpdateState.Update && _bundleTag != BundleTag.Uninstall)
            {
                return true;
            }
            return false;
        }

        public override bool Validate()
        {
            return true;
        }
        public override void OnValidationFailed()
        {
        }
        public override void SetActionSpecificText(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
        }

        #endregion
        #region Event handler

        private void UpdateCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault(false) treats an indeterminate (null) state as unchecked, so
            // Continue then only advances to the next page.
            if (UpdateCheckBox.IsChecked.GetValueOrDefault(false))
                RightButtonCommand = ViewModel.UpdateCommand;
            else
                RightButtonCommand = ViewModel.NextCommand;
        }
        #endregion
        #region Private methods

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only the change to visible acts; hiding the page does nothing.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                // ContextIdle defers the move until higher-priority work such as layout and
                // rendering has run, so the page's elements are in place. If nothing has keyboard
                // focus, the null-conditional call skips the move.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.First);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);
                }));
            }
        }

        private void SetPageName(string nameKey)
        {
            // Invoke sets the header text synchronously on the page's dispatcher thread.
            Dispatcher.Invoke(() => { PageName.PageNameText.Text = StringResource[nameKey]; });
        }
        #endregion

    }
}
