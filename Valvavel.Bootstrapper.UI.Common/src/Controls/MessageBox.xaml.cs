/*
 * Shows a topmost, draggable dialog whose title, message and button captions are looked up by key
 * in the installation model's string resources. The caller chooses whether the dialog has one
 * button or two. OK reports true and Cancel reports false through DialogResult. Placeholders in
 * the message can be filled in after construction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Valvavel.Bootstrapper.UI.Common.Controls
{
    public partial class MessageBox
    {
        #region Members

        private readonly InstallationModel _installationModel;
        #endregion

        #region Constructor

        /// <summary>
        /// Every key goes through the dictionary indexer, so a key missing from StringResource
        /// throws KeyNotFoundException here. With one button, Cancel is collapsed and OK becomes
        /// the default button, docked at the bottom. With two buttons, Cancel is the default, so
        /// pressing Enter declines.
        /// </summary>
        public MessageBox(InstallationModel installationModel, string titleIndexName, string messageIndexName, bool cancelButtonVisible = false, string okButtonIndex = "OK", string cancelButtonIndex = "Cancel")
        {
            _installationModel = installationModel;
            InitializeComponent();

            CustomTitle.Text = StringResource[titleIndexName];
            MessageTextBlock.Text = StringResource[messageIndexName];
            if (!cancelButtonVisible)
            {
                cancelButton.Visibility = Visibility.Collapsed;
                cancelButton.IsDefault = false;
                okButton.Focus();
                okButton.IsDefault = true;
                DockPanel.SetDock(okButton, Dock.Bottom);
            }
            else
            {
                cancelButton.IsDefault = true;
                cancelButton.Focus();
            }
            okButton.Content = StringResource[okButtonIndex];
            cancelButton.Content = StringResource[cancelButtonIndex];

            Topmost = true;
        }

        /// <summary>
        /// Replaces every %variable% token in the text currently shown. For example, variable
        /// "Product" with value "Suite" turns "Remove %Product%?" into "Remove Suite?". Repeated
        /// calls work on the already replaced text.
        /// </summary>
        public void ReplaceVariableInMessage(string variable, string value)
        {
            string message = MessageTextBlock.Text;
            message = message.Replace("%" + variable + "%", value);
            MessageTextBlock.Text = message;
        }



        #endregion

        #region Properties

        public Dictionary<string, string> StringResource => _installationModel.StringResource;

        #endregion

        #region EventHandling

        /// <summary>
        /// DragMove needs the left mouse button to be down, which this handler's event guarantees.
        /// </summary>
        private void RectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set when the window was shown with ShowDialog
            try
            {
                DialogResult = true;
            }
            catch (System.InvalidOperationException)
            {
                // nothing to do here.. just avoiding crash when showing window not as dialog
            }
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion
    }
}
