/*
 * Runs the scout system check once, in the constructor, and turns its result into a page of the
 * setup wizard. The check state and problem list stored there drive everything afterwards.
 * HasToBeShown hides the page when no problem was found. Initialize sets up the navigation buttons
 * and then calls SetContent, which overrides the right button and fills the warning or error
 * panel. A QuickScout setting of "1" skips the check, and an error result lets the window close
 * directly through its X button once the page is visible.
 */
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// Interaction logic for ScoutPage.xaml
    /// </summary>
    public partial class ScoutPage : PageBase
    {
        /// <summary>
        /// Fixed for the page's lifetime: NoProblem hides the page, while Warning and Error select
        /// the panel and the right button that SetContent shows.
        /// </summary>
        private readonly CheckState _state;
        /// <summary>
        /// Filled through the out parameter of CheckScout, or empty when the check is skipped; in
        /// the Error case only its first entry is displayed.
        /// </summary>
        private readonly List<ScoutProblem> _problemList;
        private readonly BundleTag _bundleTag;


        public ScoutPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, InstallationMode installationMode, BundleTag bundleTag, InstallationBehavior behavior, bool isClientMajorUpdate) : base(viewModel, installationModel, settings, stateMachine)
        {
            InitializeComponent();

            _bundleTag = bundleTag;
            //Für temporäre schnelle und einfache Maskierung aller Scoutchecks über Variable QUICK oder quick
            var quickScoutSetting = Settings.GetSettingValue(SettingsVariable.QuickScout.GetEnumValue());
            // Only the exact text "1", in any case, skips the check; a missing setting or values
            // such as "true" or "01" run it.
            if (quickScoutSetting != null && string.Compare(quickScoutSetting.ToString(), "1", StringComparison.OrdinalIgnoreCase) == 0)
            {
                InstallationEngine.Log(LogLevel.Standard, "Skip Scout Check");
                _problemList = new List<ScoutProblem>();
                _state = CheckState.NoProblem;
            }
            else
            {
                // True for a Client bundle in a major update not started from netsetup, or for any
                // bundle other than Client, Server and TreeEdit when the behavior is Client,
                // Single or NTWServer. Example: a Server bundle always yields false, whatever the
                // behavior.
                var activateServerScoutMessages =
                    (_bundleTag == BundleTag.Client && !HelperClass.IsStartedFromNetsetup()) && isClientMajorUpdate
                    ||
                    (_bundleTag != BundleTag.Client && _bundleTag != BundleTag.Server && _bundleTag != BundleTag.TreeEdit
                        ? behavior == InstallationBehavior.Client ||
                          behavior == InstallationBehavior.Single ||
                          behavior == InstallationBehavior.NTWServer
                        : false);
                var serial = Settings.GetSerial();
                // Returns the overall state and hands back the found problems through the out
                // parameter.
                _state = SystemCheck.CheckScout(out  _problemList, StringResource, installationMode, activateServerScoutMessages, bundleTag, settings, installationModel, serial);
            }
            // Subscribed only after _state is set, because the handler reads it.
            IsVisibleChanged += ScoutPageIsVisibleChanged;


            //Sets the bold element on the first position of the left side text.
            WarningHeaderBlock = HelperClass.GetTextBlockWithBoldElement(StringResource["ScoutYellowHeader"], WarningHeaderBlock);
            ErrorHeaderBlock = HelperClass.GetTextBlockWithBoldElement(StringResource["ScoutRedHeader"], ErrorHeaderBlock);

            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock, StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            // Clears any text decoration on the first inline of the hints text after the
            // hyperlinks have been built.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            SetPageName("WelcomeHeader");
        }

        private void ListViewScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var listview = (System.Windows.Controls.ScrollViewer)sender;
            // A wheel notch away from the user gives a positive Delta such as 120, so subtracting
            // it scrolls up by that amount. Marking the event handled stops an outer scroll
            // container from also reacting.
            listview.ScrollToVerticalOffset(listview.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void SetPageName(string nameKey)
        {
            // Invoke runs the assignment synchronously on the UI thread, so the call is also valid
            // from other threads.
            Dispatcher.Invoke(() => PageName.PageNameText.Text = StringResource[nameKey]);
        }

        private void ScoutPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            #region Visibility

            // Runs on every visibility change, so an error page enables closing by X as soon as it
            // appears.
            if (IsVisible && _state == CheckState.Error)
            {
                StateMachine.EnableDirectCloseOnX();
            }

            if ((bool)e.NewValue)
            {
                // ContextIdle defers the focus move until layout and rendering have finished. The
                // focus moves from whichever element currently holds it; if none does, nothing
                // changes.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.First);

                    var keyboardFocus = Keyboard.FocusedElement as UIElement;
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                }));
            }

            #endregion
        }


        #region Public Methods

        /// <summary>
        /// Does nothing when no state machine is set, so neither buttons nor content are prepared.
        /// </summary>
        public override void Initialize()
        {
            if (StateMachine != null)
            {

                #region [ Left Button Initialisierung ]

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

                #endregion

                #region [ Right Button Initialisierung ]

                if (StateMachine.HasNextPage(this))
                {
                    RightButtonVisible = Visibility.Visible;
                    RightButtonEnabled = true;
                    RightButtonText = StringResource["Continue"];
                    RightButtonCommand = ViewModel.NextCommand;
                }
                else
                {
                    // On the last page, the right button starts the installation instead of moving
                    // on.
                    RightButtonVisible = Visibility.Visible;
                    RightButtonEnabled = true;
                    RightButtonText = StringResource["Install"];
                    RightButtonCommand = ViewModel.InstallCommand;
                }

                #endregion

                // Called last so its Warning and Error cases override the right button text and
                // command set above.
                SetContent();
            }
        }

        public override bool HasToBeShown(Settings settings)
        {
            // The settings argument is not consulted; only the stored check state decides.
            if (_state == CheckState.NoProblem)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public override bool Validate()
        {
            return true;
        }

        public override void OnValidationFailed()
        {
        }

        public override void SetActionSpecificText(LaunchAction action)
        { }

        private void SetContent()
        {
            switch (_state)
            {
                case CheckState.Warning:
                    warningStack.Visibility = Visibility.Visible;
                    RightButtonText = StringResource["Continue"];
                    RightButtonCommand = ViewModel.NextCommand;

                    // Cleared first so that calling Initialize again does not duplicate the
                    // entries.
                    warningListBox.Items.Clear();
                    foreach (var problem in _problemList)
                    {
                        Controls.ScoutListBoxItem item;
                        // Admin-rights problems use the constructor taking a flag, and all other
                        // problems get the settings and string resources.
                        if (problem.ScoutType == ScoutType.FairuseAdminRights)
                            item = new Controls.ScoutListBoxItem(problem.ErrorMessage, true);
                        else
                            item = new Controls.ScoutListBoxItem(problem.ErrorMessage, Settings, StringResource);

                        warningListBox.Items.Add(item);
                    }
                    break;

                case CheckState.Error:
                    errorStack.Visibility = Visibility.Visible;
                    RightButtonText = StringResource["FinishSetup"];
                    RightButtonCommand = ViewModel.FinishCommand;

                    // Relies on the check reporting at least one problem whenever it returns
                    // Error.
                    errorMessageTextBlock = HelperClass.ReplaceHyperlinks(errorMessageTextBlock, _problemList[0].ErrorMessage, Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 21);
                    break;
            }
        }

        #endregion
    }
}
