/*
 * Builds a list item that shows one message, either as plain text or with its link markup turned
 * into clickable hyperlinks that use the shared navigation handler.
 */
using System.Windows.Controls;

namespace Valvavel.Bootstrapper.UI.Tallatix.Controls
{
    public partial class ScoutListBoxItem
    {
        public ScoutListBoxItem(string errorMessage, bool replaceHyperlink = false)
        {
            InitializeComponent();
            if (replaceHyperlink)
            {
                // ReplaceHyperlinks returns a text block, and the field is reassigned to that
                // returned block.
                errorMessageTextBlock = Common.HelperClass.ReplaceHyperlinks(errorMessageTextBlock, errorMessage, Common.HelperClass.HyperlinkRequestNavigate);
            }
            else
            {
                errorMessageTextBlock.Text = errorMessage;
            }
        }

        /// <summary>
        /// This overload always converts links and passes the settings and string table along for
        /// the conversion.
        /// </summary>
        public ScoutListBoxItem(string errorMessage, Engine.Settings settings, System.Collections.Generic.Dictionary<string, string> stringResource)
        {
            InitializeComponent();
            errorMessageTextBlock = Common.HelperClass.ReplaceHyperlinks(errorMessageTextBlock, errorMessage, settings, stringResource, Common.HelperClass.HyperlinkRequestNavigate, -1);
        }
    }
}
