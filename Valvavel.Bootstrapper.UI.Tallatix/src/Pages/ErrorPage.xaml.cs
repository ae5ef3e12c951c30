/*
 * Builds the closing page shown after a failure, where only the right button is visible and
 * labelled from "Close", and it runs the view model's FinishCommand. Text arrives through several
 * setters, each of which marshals onto the UI thread with Dispatcher.Invoke, so the engine can
 * call them from background threads. The error text is chosen by building resource keys from the
 * error code, and optionally the launch action, then falling back from the most specific key to
 * the most general. A Layout action always shows the fixed layout error strings. When the page
 * becomes visible, keyboard focus moves to the first element in tab order.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// Interaction logic for ErrorPage.xaml
    /// </summary>
    public partial class ErrorPage : FinishPageBase
    {
        #region Constructors
        public ErrorPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            // Named elements like Header, Message and FooterControl exist only after
            // InitializeComponent, so all setup below depends on this order.
            InitializeComponent();

            LeftButtonVisible = Visibility.Hidden;
            RightButtonVisible = Visibility.Visible;

            LeftButtonEnabled = false;
            RightButtonEnabled = true;

            RightButtonText = StringResource["Close"];
            // The only active button ends the wizard through the shared finish command.
            RightButtonCommand = ViewModel.FinishCommand;
            SetPageName("ErrorPageName");

            FooterControl.InstallationHints.InstallationHintsTextBlock =
            HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock,
            StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);

            // Expects the rebuilt footer block to contain at least one inline, because FirstInline
            // is null otherwise.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
        }
        #endregion

        private void SetPageName(string nameKey)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.PageName.PageNameText.Text = this.StringResource[nameKey];
            }));
        }

        public override bool HasToBeShown(Settings settings)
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

        public override void SetActionSpecificText(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
        }

        /// <summary>
        /// Treats the argument as a resource key, not as display text; SetMessage is the variant
        /// that takes literal text.
        /// </summary>
        public override void SetMessageKey(string messageKey)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.Message.Text = this.StringResource[messageKey];
            }));
        }

        public override void SetMessage(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.Message.Text = message;
            }));
        }

        public override void SetErrorMessage(int errorCode)
        {
            // Checks the engine's current action, not a parameter, so this overload also handles
            // Layout when it is reached as a fallback.
            if (this.InstallationModel.InstallationEngine.CurrentAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Layout)
            {
                SetLayoutErrorMessage();
                return;
            }

            // Both keys must exist before either is used. For example, code 5 needs
            // "ErrorMessage5Header" and "ErrorMessage5Body"; if only one is present, this branch
            // is skipped.
            if (StringResource.ContainsKey("ErrorMessage" + errorCode + "Header") &&
                StringResource.ContainsKey("ErrorMessage" + errorCode + "Body"))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.Header.Text = this.StringResource["ErrorMessage" + errorCode + "Header"];
                    // Empties the block first, so the body rebuilt into the same Message element
                    // does not follow text from an earlier message.
                    this.Message.Text = string.Empty;

                    // The Message field is replaced by the returned block, so later setters write
                    // into that block.
                    this.Message =
                    HelperClass.ReplaceHyperlinks(Message, StringResource["ErrorMessage" + errorCode + "Body"],
                    Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
                }));
                return;
            }

            // Falls back to the single key "ErrorMessage5" for code 5, which changes only the
            // message text. If this key is also missing, the page keeps whatever it showed before.
            if (StringResource.ContainsKey("ErrorMessage" + errorCode))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.Message.Text = this.StringResource["ErrorMessage" + errorCode];
                }));
            }
        }

        public override void SetErrorMessage(int errorCode, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
            if (action == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Layout)
            {
                SetLayoutErrorMessage();
                return;
            }

            // Keys carry the action name as a suffix. For code 5 and Repair, both
            // "ErrorMessage5HeaderRepair" and "ErrorMessage5BodyRepair" must exist.
            if (StringResource.ContainsKey("ErrorMessage" + errorCode + "Header" + action.ToString()) &&
                StringResource.ContainsKey("ErrorMessage" + errorCode + "Body" + action.ToString()))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.Header.Text = this.StringResource["ErrorMessage" + errorCode + "Header" + action.ToString()];
                    // The body is set as plain text here, without the hyperlink processing the
                    // action-less overload applies.
                    this.Message.Text = this.StringResource["ErrorMessage" + errorCode + "Body" + action.ToString()];
                }));
                return;
            }

            if (StringResource.ContainsKey("ErrorMessage" + errorCode + action.ToString()))
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    this.Message.Text = this.StringResource["ErrorMessage" + errorCode + action.ToString()];
                }));
                return;
            }

            // When no action-specific key exists, it defers to the action-less overload, which
            // repeats the Layout check using the engine's current action.
            SetErrorMessage(errorCode);
        }

        /// <summary>
        /// Uses fixed keys that do not depend on the error code, so every Layout failure shows the
        /// same header and message.
        /// </summary>
        private void SetLayoutErrorMessage()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.Header.Text = this.StringResource["LayoutErrorHeader"];
                this.Message.Text = this.StringResource["LayoutErrorMessage"];
            }));
        }

        public override void SetInformation(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                this.ErrorInformation.Text = message;
                // The information block is made visible only once content is set.
                this.ErrorInformation.Visibility = Visibility.Visible;
            }));
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Set focus at loading-time.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue == true)
            {
                // Deferred to ContextIdle so focus moves after the page has been laid out.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate()
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.First);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    // With no focused element, focus stays where it is.
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);
                    }
                }
                ));
            }
        }
    }
}
