/*
 * Shows a warning after the user has chosen to keep data, and offers Back or Close. Back wraps the
 * previous command and also removes this page from the state machine. Close wraps the finish
 * command and enables closing directly through the window's X. The warning text is built with
 * hyperlinks, which are then recoloured and have their underline removed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.Controls;
using Valvavel.Bootstrapper.Engine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class BackupWarningPage : PageBase
    {
        public BackupWarningPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            InitializeComponent();

            LeftButtonEnabled = true;
            LeftButtonVisible = Visibility.Visible;
            LeftButtonText = StringResource["Back"];
            // A provisional command, replaced below when a view model is passed in.
            LeftButtonCommand = ViewModel?.PreviousCommand;

            RightButtonEnabled = true;
            RightButtonVisible = Visibility.Visible;
            RightButtonText = StringResource["Close"];

            if (viewModel != null)
            {
                // EnableDirectCloseOnX is part of the Close action, so closing from this page is
                // handled as a direct close.
                RightButtonCommand = new CommandWrapper(ViewModel.FinishCommand, () =>
                {
                    StateMachine.EnableDirectCloseOnX();
                });

                LeftButtonCommand = viewModel.PreviousCommand;
                // Removing this page on Back means it does not stay in the sequence after the user
                // returns. The decision page inserts a new instance when needed.
                LeftButtonCommand = new CommandWrapper(viewModel.PreviousCommand, () =>
                {
                    stateMachine.RemovePage(this);
                });
            }

            // Cleared before the replacement fills the block from BackupWarning3.
            Message2.Text = string.Empty;
            Message2 = HelperClass.ReplaceHyperlinks(Message2, StringResource["BackupWarning3"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 1);
            RestyleHyperlink(Message2);

            SetPageName("BackupWarningPageName");

            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock
                , StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
        }

        /// <summary>
        /// Only direct children of the block are checked, so a hyperlink nested inside another span
        /// keeps its style. FindResource throws if HyperlinkForegroundBrush is not found.
        /// </summary>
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
        /// Always true, so no setting hides this page once it is in the sequence.
        /// </summary>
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

        #region IPage Implementation

        public override void SetActionSpecificText(LaunchAction action)
        {
        }

        #endregion
    }
}
