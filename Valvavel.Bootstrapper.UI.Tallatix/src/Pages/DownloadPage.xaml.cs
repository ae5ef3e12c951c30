/*
 * Sets up a wizard page that hides and disables both navigation buttons, so the user cannot move
 * on through them while it is shown. Its heading comes from the "UpdateReplaceHeader" string, and
 * its footer hint text is rebuilt with hyperlinks. Each time the page becomes visible, keyboard
 * focus moves to the first element in tab order. The page always asks to be shown and always
 * passes validation.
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
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage : PageBase
    {
        #region Constructors
        public DownloadPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            // Named XAML elements such as PageName and FooterControl are only assigned inside
            // InitializeComponent, so every step below that touches them must come after it.
            InitializeComponent();

            // Hidden and disabled together, so the buttons neither show nor react while this page
            // is active.
            LeftButtonVisible = Visibility.Hidden;
            RightButtonVisible = Visibility.Hidden;

            LeftButtonEnabled = false;
            RightButtonEnabled = false;

            // Subscribed in the constructor so the focus handler also runs the first time the page
            // appears.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);

            SetPageName("UpdateReplaceHeader");

            // ReplaceHyperlinks returns a text block, and that result replaces the footer's block
            // instead of the block being edited in place.
            FooterControl.InstallationHints.InstallationHintsTextBlock =
            HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock,
            StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);

            // Removes decorations from the first inline only, and expects the rebuilt block to
            // hold at least one inline, since FirstInline is null on an empty block.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
        }
        #endregion

        public override bool HasToBeShown(Settings settings)
        {
            // Ignores the settings and always returns true, so this page is never skipped.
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

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Set focus at loading-time.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue == true)
            {
                // Runs at ContextIdle, after the page has been laid out, so the elements the focus
                // move needs already exist.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate()
                {
                    TraversalRequest request = new TraversalRequest(FocusNavigationDirection.First);
                    UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

                    // If nothing has keyboard focus there is nothing to move from, and focus is
                    // left as it is.
                    if (keyboardFocus != null)
                    {
                        keyboardFocus.MoveFocus(request);
                    }
                }
                ));
            }
        }

        private void SetPageName(string nameKey)
        {
            // Invoke runs the update synchronously on the UI thread, so this method can be called
            // from any thread.
            Dispatcher.Invoke(new Action(() =>
            {
                this.PageName.PageNameText.Text = this.StringResource[nameKey];
            }));
        }
    }
}
