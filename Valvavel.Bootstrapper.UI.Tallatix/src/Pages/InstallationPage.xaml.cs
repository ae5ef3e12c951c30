/*
 * Sets up a progress page whose navigation buttons are hidden and disabled. Its heading and
 * explanation change with the launch action. The constructor shows the installation heading, and
 * SetActionSpecificText later swaps the heading and explanation to uninstall or repair texts. The
 * page always asks to be shown and always passes validation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : PageBase
    {
        #region Constructors
        public InstallationPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            // PageName, FooterControl and Explaination are assigned only by InitializeComponent,
            // so it has to run first.
            InitializeComponent();

            LeftButtonVisible = Visibility.Hidden;
            RightButtonVisible = Visibility.Hidden;

            LeftButtonEnabled = false;
            RightButtonEnabled = false;

            // This is the starting heading; SetActionSpecificText may replace it.
            SetPageName("InstallationHeader");

            FooterControl.InstallationHints.InstallationHintsTextBlock =
            HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock,
            StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);

            // Expects the rebuilt footer block to have at least one inline, as FirstInline is null
            // on an empty block.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
        }
        #endregion

        public override bool HasToBeShown(Settings settings)
        {
            // Settings are ignored, so the page is never skipped.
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
            string header = "InstallationHeader";
            string explaination = "InstallationExplaination";

            // Only Uninstall and Repair change the keys. Every other action, including Install and
            // Layout, keeps the installation texts.
            switch (action)
            {
                case LaunchAction.Uninstall:
                    header = "UninstallHeader";
                    explaination = "UninstallExplaination";
                    break;
                case LaunchAction.Repair:
                    header = "RepairHeader";
                    explaination = "RepairExplaination";
                    break;
                default:
                    break;
            }

            SetPageName(header);
            // Unlike SetPageName, this writes to the element directly without Dispatcher.Invoke,
            // so the method must be called on the UI thread, where WPF elements can be accessed.
            Explaination.Text = StringResource[explaination];
        }

        private void SetPageName(string nameKey)
        {
            // Invoke marshals the write onto the UI thread and waits for it to finish.
            Dispatcher.Invoke(new Action(() =>
            {
                this.PageName.PageNameText.Text = this.StringResource[nameKey];
            }));
        }
    }
}
