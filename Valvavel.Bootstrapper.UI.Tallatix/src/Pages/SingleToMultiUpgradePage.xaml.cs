/*
 * Defines a wizard page with Back and Finish buttons that run the view model's Previous and Finish
 * commands. Its constructor also rebuilds the footer hint text with hyperlinks and sets the page
 * title on the UI thread. The page is always shown and always passes validation.
 */
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class SingleToMultiUpgradePage : PageBase
    {
        public SingleToMultiUpgradePage(ViewModel viewModel, InstallationModel installationModel, Engine.Settings settings, StateMachine stateMachine) : base(viewModel, installationModel, settings, stateMachine)
        {
            InitializeComponent();

            this.LeftButtonVisible = Visibility.Visible;
            this.RightButtonVisible = Visibility.Visible;

            this.LeftButtonEnabled = true;
            this.RightButtonEnabled = true;

            LeftButtonText = this.StringResource["Back"];
            LeftButtonCommand = this.ViewModel.PreviousCommand;

            RightButtonText = this.StringResource["Finish"];
            RightButtonCommand = this.ViewModel.FinishCommand;

           // ReplaceHyperlinks returns a new text block that replaces the footer's own. The
           // decoration reset below must come after it, because it reads the new block's first
           // inline.
           this.FooterControl.InstallationHints.InstallationHintsTextBlock =
                HelperClass.ReplaceHyperlinks(this.FooterControl.InstallationHints.InstallationHintsTextBlock, this.StringResource["InstallationsHinweise"], this.Settings, this.StringResource,
                    HelperClass.HyperlinkRequestNavigate, 20);

            // FirstInline must exist here: if the hint string yields no inlines, this line throws
            // a NullReferenceException.
            this.FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;

            SetPageName("ServerChangeHeader");
        }

        /// <summary>
        /// Dispatcher.Invoke runs synchronously on the UI thread, so the title is set before the
        /// method returns, whichever thread calls it.
        /// </summary>
        private void SetPageName(String nameKey)
        {
            Dispatcher.Invoke(() => { PageName.PageNameText.Text = this.StringResource[nameKey]; });
        }

        /// <summary>
        /// Ignores settings and returns true, so this page is never skipped for configuration
        /// reasons.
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

        public override void SetActionSpecificText(LaunchAction action)
        { }
    }
}
