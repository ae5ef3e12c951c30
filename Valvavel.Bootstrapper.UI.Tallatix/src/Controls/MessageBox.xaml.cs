/*
 * Shows a topmost dialog whose title, message and button captions are looked up by key in the
 * installation model's string dictionary, with Cancel optionally collapsed. Callers can then fill
 * %name% placeholders in the message, and the buttons report true or false through DialogResult
 * before closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Valvavel.Bootstrapper.UI.Common;

namespace Valvavel.Bootstrapper.UI.Tallatix.Controls
{
  public partial class MessageBox : Window
  {
    private readonly InstallationModel _installationModel;

    public MessageBox(InstallationModel installationModel, string titleIndexName, string messageIndexName,
      bool cancelButtonVisible = false, string okButtonIndex = "OK", string cancelButtonIndex = "Cancel")
    {
      // Must be set before the lookups below, since StringResource reads through this field; a
      // missing key makes the dictionary indexer throw.
      _installationModel = installationModel;
      InitializeComponent();

      CustomTitle.Text = StringResource[titleIndexName];
      MessageTextBlock.Text = StringResource[messageIndexName];
      cancelButton.Visibility = cancelButtonVisible ? Visibility.Visible : Visibility.Collapsed;
      okButton.Content = StringResource[okButtonIndex];
      cancelButton.Content = StringResource[cancelButtonIndex];
      Topmost = true;
    }

    public void ReplaceVariableInMessage(string variable, string value)
    {
      string xmlstring = MessageTextBlock.Text;
      // Replaces every occurrence: with variable "DIR", each "%DIR%" becomes value.
      xmlstring = xmlstring.Replace("%" + variable + "%", value);
      MessageTextBlock.Text = xmlstring;
    }

    public Dictionary<string, string> StringResource
    {
      get { return _installationModel.StringResource; }
    }

    private void RectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DragMove();
    }

    private void OkButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        // WPF throws InvalidOperationException here if the window was opened with Show rather than
        // ShowDialog; swallowing it lets Close still run.
        DialogResult = true;
      }
      catch (InvalidOperationException)
      {
      }
      Close();
    }

    private void CancelButtonClick(object sender, RoutedEventArgs e)
    {

      try
      {
        DialogResult = false;
      }
      catch (InvalidOperationException)
      {
      }
      Close();
    }
  }
}
