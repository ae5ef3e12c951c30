/*
 * Asks during a modify run whether existing data should be kept, and queues a warning page after
 * itself when that choice is confirmed. The constructor keeps Continue disabled until either radio
 * button is clicked. It then wraps the next command so that, when the with-data button is checked,
 * a fresh BackupWarningPage goes into the state machine's sequence. HasToBeShown limits the page
 * to the Modify behavior with one of three bundle tags. Each time the page becomes visible,
 * keyboard focus moves to its first focusable element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.UI.Common.Controls;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class BackupDecisionPage : PageBase
    {
        /// <summary>
        /// Fixed at construction and read by HasToBeShown to decide whether the page appears.
        /// </summary>
        public BundleTag BundleTag { get; }

        public InstallationBehavior InstallationBehavior { get; set; }

        public BackupDecisionPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, BundleTag bundleTag, InstallationBehavior installationBehavior)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            BundleTag = bundleTag;
            InstallationBehavior = installationBehavior;
            InitializeComponent();

            // There is no back button here, and Continue starts visible but disabled, so a choice
            // must be made before moving on.
            LeftButtonVisible = Visibility.Hidden;
            LeftButtonEnabled = false;

            RightButtonVisible = Visibility.Visible;
            RightButtonEnabled = false;

            if (viewModel != null)
            {
                RightButtonCommand = viewModel.NextCommand;

                // The wrapped action inserts the warning page only when the with-data button is
                // checked. An unchecked or null state adds nothing, so a first-install choice
                // leads straight on. Each run of the action creates a new warning page instance.
                RightButtonCommand = new CommandWrapper(viewModel.NextCommand, () =>
                {
                    if (WithDataRadioButton.IsChecked.HasValue)
                    {
                        if (WithDataRadioButton.IsChecked.Value) //with Data
                        {
                            stateMachine.InsertPageAfterSelf(this, new BackupWarningPage(viewModel , installationModel, settings, stateMachine));
                        }
                    }
                });
            }
            RightButtonText = StringResource["Continue"];

            // Either choice enables Continue. Neither command disables it again, so it stays
            // enabled even if the selection changes later.
            WithDataRadioButton.Command = new ActionCommand(o =>
            {
                RightButtonEnabled = true;
            });
            FirstInstallRadioButton.Command = new ActionCommand(o =>
            {
                RightButtonEnabled = true;
            });

            // The footer hints are built with links from the InstallationsHinweise text, and then
            // the underline is removed from the first inline.
            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock
                , StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            IsVisibleChanged += OnIsVisibleChanged;
            SetPageName("BackupDecisionPageName");
        }

        private void SetPageName(string nameKey)
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so the title is
            // set by the time this returns.
            Dispatcher.Invoke(new Action(() =>
            {
                PageName.PageNameText.Text = StringResource[nameKey];
            }));
        }

        public override bool HasToBeShown(Engine.Settings settings)
        {
            // For example, Modify with QM_ESSENTIAL shows the page, while Install with
            // QM_ESSENTIAL or Modify with any other tag hides it. Both outcomes are logged.
            if (InstallationBehavior == InstallationBehavior.Modify 
                && (BundleTag == BundleTag.QM_PROF || BundleTag == BundleTag.QM_ESSENTIAL || BundleTag == BundleTag.SESAM_QZ))
            {
                InstallationEngine.Log(LogLevel.Standard, $"InstallationBehavior is {InstallationBehavior} and BundleTag is {BundleTag}. Showing BackupDecisionPage");
                return true;
            }
            InstallationEngine.Log(LogLevel.Standard, $"InstallationBehavior is {InstallationBehavior} and BundleTag is {BundleTag}. Not showing BackupDecisionPage");
            return false;
        }

        /// <summary>
        /// There is nothing to check here, because the radio buttons already gate progress through
        /// the Continue button.
        /// </summary>
        public override bool Validate()
        {
            return true;
        }

        public override void OnValidationFailed()
        {
        }

        #region IPage Implementation

        public override void SetActionSpecificText(LaunchAction action)
        {
        }

        #endregion

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Reacts only when the page turns visible, not when it is hidden.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                // Deferred to ContextIdle so that pending higher-priority dispatcher work, such as
                // layout and rendering of the newly shown page, finishes first.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.First);

                    // Focus moves relative to the element that currently has keyboard focus. If
                    // that element is not a UIElement, nothing happens.
                    if (Keyboard.FocusedElement is UIElement keyboardFocus)
                    {
                        keyboardFocus.MoveFocus(tRequest);
                    }
                }));
            }
        }
    }
}
