/*
 * Shows the wizard's first page with no Back button and a Continue button that runs the view
 * model's Next command. It also rebuilds the footer hints with hyperlinks. Each time the page
 * becomes visible, keyboard focus moves to the first element once the dispatcher is idle. The page
 * is shown only when the state machine reports no page before it.
 */
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class WelcomePage : PageBase
    {
        public WelcomePage(ViewModel viewModel, InstallationModel installationModel, Engine.Settings settings, StateMachine stateMachine) : base(viewModel, installationModel, settings, stateMachine)
        {
            this.InitializeComponent();
            this.LeftButtonVisible = Visibility.Hidden;
            this.LeftButtonEnabled = false;
            this.RightButtonVisible = Visibility.Visible;
            this.RightButtonEnabled = true;

            // With a null viewModel the Continue button gets no command here, although its text is
            // still set.
            if (viewModel != null)
            {
                this.RightButtonCommand = viewModel.NextCommand;
            }

            this.RightButtonText = this.StringResource["Continue"];

            this.FooterControl.InstallationHints.InstallationHintsTextBlock =
                HelperClass.ReplaceHyperlinks(this.FooterControl.InstallationHints.InstallationHintsTextBlock, this.StringResource["InstallationsHinweise"], this.Settings, this.StringResource,
                    HelperClass.HyperlinkRequestNavigate, 20);

            // Removes the text decoration from the first inline of the rebuilt footer block. This
            // throws if that block has no inlines.
            this.FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            IsVisibleChanged += this.OnIsVisibleChanged;

            this.SetPageName("WelcomePageName");
        }

        /// <summary>
        /// Does nothing, so no extra setup runs when the wizard initializes this page.
        /// </summary>
        public override void Initialize()
        {
        }

        void SetPageName(String nameKey)
        {
            // Dispatcher.Invoke runs synchronously on the UI thread, so the title is set before
            // the constructor continues.
            Dispatcher.Invoke(() =>
            {
                PageName.PageNameText.Text = this.StringResource[nameKey];
            });
        }

        /// <summary>
        /// Ignores settings. With a null StateMachine the page is never shown; otherwise it is
        /// shown only while the state machine finds no earlier page for it.
        /// </summary>
        public override bool HasToBeShown(Engine.Settings settings)
        {
            if (this.StateMachine != null && !this.StateMachine.HasPreviousPage(this))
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

        public override void SetActionSpecificText(LaunchAction action)
        { }

        /// <summary>
        /// Only the change to visible matters. The ContextIdle priority lets layout and rendering
        /// finish before focus moves to the first focusable element.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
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
        }
    }
}
