/*
 * A maintenance wizard page with every navigation button hidden that offers to extend the update
 * guarantee. HasToBeShown decides once and caches the answer. A prebuilt SerialNumberPage is
 * inserted after this page only when the page's button is clicked. It is removed again on every
 * visibility change, so it appears only after an explicit click.
 */
using System;
using System.Windows;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Input;
using Version = System.Version;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
  public partial class MaintenanceUpdateGuaranteePage : PageBase
  {
    /// <summary>
    /// Set after the first HasToBeShown call so the license files and version are read only once;
    /// the cached result is then reused.
    /// </summary>
    private bool _initialized;
    private bool _hasToBeShown;
    private SerialNumberPage _serialPage;

    public ICommand NextPageCommand { get; set; }

    public MaintenanceUpdateGuaranteePage(ViewModel viewModel, InstallationModel installationModel, Settings settings)
      : base(viewModel, installationModel, settings)
    {
      InitializeComponent();

      LeftButtonVisible = Visibility.Hidden;
      OptionsButtonVisible = Visibility.Hidden;
      RightButtonVisible = Visibility.Hidden;

      LeftButtonEnabled = false;
      OptionsButtonEnabled = false;
      RightButtonEnabled = false;

      NextPageCommand = ViewModel.NextCommand;

      _serialPage = new SerialNumberPage(ViewModel, InstallationModel, Settings);
      _serialPage.InitializeExtendUpdateGuarantee(StateMachine);

      IsVisibleChanged += OnIsVisibleChanged;
      InstallationHintsBlock = HelperClass.ReplaceHyperlinks(InstallationHintsBlock, StringResource["InstallationsHinweise"], Settings, StringResource,
                                                             HelperClass.HyperlinkRequestNavigate);
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Fires on both show and hide, so a serial page inserted by an earlier click is dropped
      // whenever the user returns here or leaves.
      StateMachine.RemoveAfterSelf(this, _serialPage);
    }

    public override bool HasToBeShown(Settings settings)
    {
      if (!_initialized)
      {
        // A SetupType of "2" (compared ignoring case) hides the page and caches false without
        // touching the license files.
        if (Settings.GetVariable(Variable.SetupType.GetEnumValue()) != null && string.Compare(Settings.GetVariable(Variable.SetupType.GetEnumValue()).ToString(), "2", StringComparison.OrdinalIgnoreCase) == 0)
        {          
          _hasToBeShown = false;
          _initialized = true;
          return _hasToBeShown;
        }

        string fairusePath = BootstrapperConfiguration.Instance.FairusePath;
        // Substitutes variables in the configured path and strips double quotes, so a quoted path
        // becomes a plain one.
        fairusePath = Settings.ReplaceVariables(fairusePath).Replace("\"", "");

        InstallationEngine.Log(LogLevel.Standard, "fairuse path: " + fairusePath);
        string productId = HelperClass.GetTallatixProductId();
        InstallationEngine.Log(LogLevel.Standard, "product Id: " + productId);

        var isUpdateGuaranteeDueToExpire = LicenseHandler.IsUpdateGuaranteeDueToExpire(fairusePath, productId);

        // Version.Parse throws if WixBundleVersion is not a valid version string; for "3.50.1"
        // Minor is 50.
        var editionXmlVersion = Version.Parse((InstallationEngine.GetVariable("WixBundleVersion")).ToString());
        var installedLicenseBits = LicenseHandler.GetInstalledVersionLicenseBits(fairusePath, productId);

        // && binds tighter than ||, so a guarantee due to expire alone shows the page. Otherwise
        // Minor must be at least 50 with ZwischenUpdate null or false. Example: Minor 49 and not
        // expiring gives false.
        if (editionXmlVersion.Minor >= 50 && (installedLicenseBits.ZwischenUpdate == null || installedLicenseBits.ZwischenUpdate != true) ||
            isUpdateGuaranteeDueToExpire)
          _hasToBeShown = true;
        else
          _hasToBeShown = false;

        _initialized = true;
      }

      return _hasToBeShown;
    }

    public override bool Validate()
    {
      return true;
    }

    public override void OnValidationFailed()
    {
    }

    public override void SetActionSpecificText(LaunchAction action)
    {
      return;
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
      // Inserted before NextCommand runs so that the page advanced to is the serial page.
      StateMachine.InsertPageAfterSelf(this, _serialPage);
      ViewModel.NextCommand.Execute(sender);
    }
  }
}
