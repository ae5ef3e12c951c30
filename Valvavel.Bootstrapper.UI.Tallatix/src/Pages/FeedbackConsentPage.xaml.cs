/*
 * Asks whether feedback may be sent and stores the answer in Settings.SendFeedback. Yes and No are
 * mapped to the footer's right and left buttons when Initialize runs. Each answer records that a
 * decision was made and advances through the view model's next command if that command can
 * execute. _decisionMade then drives HasToBeShown. The page is skipped while consent already
 * exists and nothing has been answered here, skipped once right after an answer, and shown
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.Controls;
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Linq;
using System.Windows.Documents;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class FeedbackConsentPage : PageBase
    {
        /// <summary>
        /// Null until the user answers, and true right after an answer. HasToBeShown resets it to
        /// false once the one skip has been used.
        /// </summary>
        private bool? _decisionMade;
        public ICommand PrivacyConsentYesCommand { get; }
        public ICommand PrivacyConsentNoCommand { get; }

        public FeedbackConsentPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            InitializeComponent();

            // The message text is appended after the inlines declared in markup. The first
            // InlineUIContainer found is then moved to the end, so the embedded element follows
            // the text instead of preceding it.
            ConsentMessage1?.Inlines.Add(StringResource["ConsentMessage1"]);
            var container = ConsentMessage1?.Inlines.FirstOrDefault(inlineItem => inlineItem is InlineUIContainer);

            if (container is not null)
            {
                ConsentMessage1!.Inlines.Remove(container);
                ConsentMessage1.Inlines.Add(container);
            }

            // Both messages get their links from their string resources, and then the links are
            // recoloured and have their underlines removed.
            ConsentMessage2 = HelperClass.ReplaceHyperlinks(ConsentMessage2, StringResource["ConsentMessage2"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 19);
            RestyleHyperlink(ConsentMessage2);
            ConsentMessage3 = HelperClass.ReplaceHyperlinks(ConsentMessage3, StringResource["ConsentMessage3"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 19);
            RestyleHyperlink(ConsentMessage3);

            PrivacyConsentYesCommand = new ActionCommand(OnPrivacyConsentYesExecuted);
            PrivacyConsentNoCommand = new ActionCommand(OnPrivacyConsentNoExecuted);

            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock
                , StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            // With IsDefault off, pressing Enter does not trigger Yes, so an answer needs an
            // explicit button press.
            FooterControl.rightButton.IsDefault = false;
            FooterControl.rightButton.Style = FindResource("LxButton") as Style;

            SetPageName("ConsentPageName");
        }

        /// <summary>
        /// The buttons are set up only when a state machine is present. Without one, the footer
        /// keeps whatever state the constructor left.
        /// </summary>
        public override void Initialize()
        {
            if (StateMachine is not null)
            {
                LeftButtonVisible = Visibility.Visible;
                LeftButtonEnabled = true;
                LeftButtonText = StringResource["No"];
                LeftButtonCommand = PrivacyConsentNoCommand;

                RightButtonVisible = Visibility.Visible;
                RightButtonEnabled = true;
                RightButtonText = StringResource["Yes"];
                RightButtonCommand = PrivacyConsentYesCommand;
            }
        }

        public override bool HasToBeShown(Settings settings)
        {
            // For example, on a first visit with SendFeedback already true the page is hidden, and
            // with SendFeedback false it is shown.
            if (!_decisionMade.HasValue && Settings.SendFeedback)
            {
                //Hide the page as long as we don't need to make a decision and consent was given a priori
                return false;
            }

            // After Yes or No, the next check hides the page once and resets the flag to false, so
            // every later check returns true.
            if (_decisionMade.HasValue && _decisionMade.Value)
            {
                //Hide the page once as it's job is done
                _decisionMade = false;      //This ensures being displayed in future e.g. on back button
                return false;
            }

            return true;
        }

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

        private void RestyleHyperlink(TextBlock textBlock)
        {
            if (textBlock is { Inlines: { } })
            {
                foreach (var inline in textBlock.Inlines)
                {
                    if (inline is Hyperlink)
                    {
                        inline.Foreground = (Brush)FindResource("HyperlinkForegroundBrush");
                        inline.TextDecorations = null;
                    }
                }
            }
        }

        private void SetPageName(string nameKey)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                PageName.PageNameText.Text = StringResource[nameKey];
            }));
        }

        /// <summary>
        /// If NextCommand cannot execute, the answer is still saved but the wizard stays on this
        /// page.
        /// </summary>
        private void OnPrivacyConsentYesExecuted(object arg)
        {
            _decisionMade = true;
            Settings.SendFeedback = true;
            if (ViewModel.NextCommand.CanExecute(arg))
            {
                ViewModel.NextCommand.Execute(arg);
            }
        }

        /// <summary>
        /// Same as the Yes handler, except that consent is stored as false.
        /// </summary>
        private void OnPrivacyConsentNoExecuted(object arg)
        {
            _decisionMade = true;
            Settings.SendFeedback = false;
            if (ViewModel.NextCommand.CanExecute(arg))
            {
                ViewModel.NextCommand.Execute(arg);
            }
        }
    }
}
