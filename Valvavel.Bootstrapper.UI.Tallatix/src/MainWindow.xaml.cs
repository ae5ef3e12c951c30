/*
 * Hosts the installer's page flow in a single frame and runs product-specific steps before and
 * after install, repair and uninstall. The constructor builds two page lists plus progress,
 * download, success and error pages, initializes the list pages, and lets the StateMachine pick
 * the first one. The override hooks use the shared Settings object and engine variables: before
 * install or repair, server bundles with Setup 1 get a netsetup folder, optional network shares
 * and a client config file. After install or repair they get a line entry in the uninstall
 * registry and a push file; after uninstall these are removed again. Window closing and the close
 * button both go through OnCancelRequest, which asks for confirmation and swaps in the error page.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.Engine.Feedback;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Valvavel.Bootstrapper.UI.Common.Controls;
using Valvavel.Bootstrapper.UI.Tallatix.Pages;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using LaunchAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction;
using LogLevel = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel;
using MessageBox = Valvavel.Bootstrapper.UI.Common.Controls.MessageBox;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Valvavel.Bootstrapper.UI.Tallatix
{
  public partial class MainWindow : MainWindowBase
  {
    /// <summary>
    /// Shared with every page and the base class; the hooks read the Setup, Netsetup,
    /// Installationdir and Network values from it, and write Netsetup back before reading it.
    /// </summary>
    private readonly Settings _settings;
    /// <summary>
    /// Bundle variant that selects which server-only steps run; Server, ServerDemo and ServerClient
    /// are tested together in most hooks, while ServerClientDemo is tested only in IsServer and
    /// ExecuteBeforeUninstallAction.
    /// </summary>
    private readonly BundleTag _bundleTag;
    /// <summary>
    /// Decides whether fairuse data is rescued before install, whether network shares are created
    /// and whether old client uninstall entries are changed after install.
    /// </summary>
    private readonly InstallationBehavior _installationBehavior;
    /// <summary>
    /// Pages for a fresh install, in the order handed to the pages and StateMachine; filled once in
    /// the constructor.
    /// </summary>
    private readonly List<PageBase> _installationPages;
    private readonly List<PageBase> _maintenancePages;
    private readonly PageBase _downloadProgressPage;
    private readonly PageBase _installationProgressPage;
    private readonly FinishPageBase _installationSuccessPage;
    private readonly FinishPageBase _installationErrorPage;
    /// <summary>
    /// Held with its concrete type so that the fairuse, registry and push-file helpers can be
    /// called on it.
    /// </summary>
    private readonly TallatixBootstrapperApplication _bootstrapperApplication;

    /// <summary>
    /// True only when the Setup setting equals "1" (string compare, case-insensitive) and the
    /// bundle is one of the four server variants. Example: Setup "1" with Client gives false; Setup
    /// "2" with Server gives false.
    /// </summary>
    private bool IsServer
    {
      // The null check guards the ToString call, so a missing Setup value yields false instead of
      // an exception.
      get { return _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)) != null && string.Compare(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), "1", StringComparison.OrdinalIgnoreCase) == 0 && (_bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerClient || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClientDemo); }
    }

    #region Page Access
    public override IList<PageBase> InstallationPages
    {
      get { return _installationPages; }
    }

    public override IList<PageBase> MaintenancePages
    {
      get { return _maintenancePages; }
    }

    public override PageBase DownloadProgressPage
    {
      get { return _downloadProgressPage; }
    }

    public override PageBase InstallationProgressPage
    {
      get { return _installationProgressPage; }
    }

    public override FinishPageBase InstallationSuccessPage
    {
      get { return _installationSuccessPage; }
    }

    public override FinishPageBase InstallationErrorPage
    {
      get { return _installationErrorPage; }
    }

    /// <summary>
    /// Overlay made visible while a cancel dialog is open and hidden again afterwards by
    /// OnCancelRequest.
    /// </summary>
    public override Rectangle FadeoutRectangle
    {
      get { return fadeoutRectangle; }
    }
    #endregion

    /// <summary>
    /// isClientMajorUpdate is used only by ScoutPage. The base constructor runs first, so
    /// ViewModel, InstallationModel, StateMachine and Mode from the base class are available when
    /// the pages are built below.
    /// </summary>
    public MainWindow(InstallationEngine installationEngine, string productName, Settings settings, TallatixBootstrapperApplication bootstrapperApplication, BundleTag bundleTag, InstallationBehavior installationBehavior, bool isClientMajorUpdate) : base(installationEngine, productName, settings, bootstrapperApplication)
    {
      _settings = settings;
      _bundleTag = bundleTag;
      _installationBehavior = installationBehavior;
      _bootstrapperApplication = bootstrapperApplication;

      // Must run before pages are shown, because pageFrame and fadeoutRectangle are created from
      // the XAML here.
      InitializeComponent();

      // Page Definitions for installation pages
      _installationPages = new List<PageBase>
      {
        new BackupDecisionPage         (ViewModel, InstallationModel, _settings, StateMachine, _bundleTag, _installationBehavior),
        new NewerVersionPage           (ViewModel, InstallationModel, _settings, StateMachine, _bundleTag),
        new ScoutPage                  (ViewModel, InstallationModel, _settings, StateMachine, Mode, _bundleTag, _installationBehavior, isClientMajorUpdate),
        new SerialNumberPage           (ViewModel, InstallationModel, _settings, StateMachine, Mode),

        new WelcomePage                (ViewModel, InstallationModel, _settings, StateMachine),
        new FeedbackConsentPage        (ViewModel, InstallationModel, _settings, StateMachine),
        new LicenseInstallPathPage     (ViewModel, InstallationModel, _settings, StateMachine, _bundleTag, _installationBehavior),
        new LayoutPathPage             (ViewModel, InstallationModel, _settings, StateMachine),
        new ModeSelectionPage          (ViewModel, InstallationModel, _settings, StateMachine, _bundleTag, _installationBehavior)
      };
      // SerialNumberPage appears in both lists as two separate instances, so each flow has its own
      // page object and state.
      _maintenancePages = new List<PageBase>
      {
        new SerialNumberPage           (ViewModel, InstallationModel, _settings, StateMachine, Mode),
        new MaintenancePage            (ViewModel, InstallationModel, _settings, StateMachine, _bundleTag),
        new SingleToMultiUpgradePage   (ViewModel, InstallationModel, _settings, StateMachine)
      };
      // These single pages are not passed through the Initialize loops below; only the two page
      // lists are.
      _installationProgressPage = new InstallationPage(ViewModel, InstallationModel, _settings, StateMachine);
      _installationSuccessPage = new SuccessPage(ViewModel, InstallationModel, _settings, StateMachine, _bundleTag);
      _installationErrorPage = new ErrorPage(ViewModel, InstallationModel, _settings, StateMachine);
      _downloadProgressPage = new DownloadPage(ViewModel, InstallationModel, _settings, StateMachine);

      // Called before the pages are initialized and before SetFirstPage.
      StateMachine.InitializeNoErrorOnBlock();
      // Page initialization for input validation
      foreach (PageBase page in _installationPages)
      {
        // Each page sets up its input validation here; this must be done before the first page is
        // chosen and shown.
        page.Initialize();
      }
      foreach (PageBase page in _maintenancePages)
      {
        page.Initialize();
      }

      // Picks the start page only after every page in both lists is initialized.
      StateMachine.SetFirstPage();

      // Routes every close request, including the title bar and Alt+F4, through MainWindowClosing
      // so an unfinished setup asks for confirmation.
      Closing += MainWindowClosing;
    }

    public override void SetPage(PageBase pageToShow)
    {
      // Dispatcher.Invoke runs synchronously on the UI thread, so a caller on an engine thread
      // blocks until the frame holds the new page.
      Dispatcher.Invoke(new Action(() =>
      {
        // The frame always holds at most one page; MainWindowClosing and OnCancelRequest read
        // Children[0] to find the current page.
        pageFrame.Children.Clear();
        pageFrame.Children.Add(pageToShow);
      }));
    }

    public void SetPage(PageBase pageToShow, LaunchAction action)
    {
      Dispatcher.Invoke(new Action(() =>
      {
        // Text is adjusted for the launch action before the page is added, so it is never
        // displayed with text from an earlier action.
        pageToShow.SetActionSpecificText(action);
        pageFrame.Children.Clear();
        pageFrame.Children.Add(pageToShow);
      }));
    }

    public override void Finish()
    {
      // Closes through the static View rather than this instance; the Closing handler then lets
      // the close through only on the success or error page or when DirectlyCloseOnX is set.
      TallatixBootstrapperApplication.View.Close();
    }

    public override bool ShowMessageBox(string titleIndex, string messageIndex, string okButtonText, string cancelButtonText)
    {
      // The dialog is modal; the two button texts and the title and message arguments are passed
      // together with InstallationModel.
      Window msgBox = new MessageBox(InstallationModel, titleIndex, messageIndex, true, okButtonText, cancelButtonText);
      msgBox.ShowDialog();
      // DialogResult is a nullable bool; null and false both give false, so only the OK button
      // returns true.
      return msgBox.DialogResult != null && (bool)msgBox.DialogResult;
    }

    public override int ExecuteBeforeInstallAction()
    {
      // Forwards with saveLicense set to true.
      return ExecuteBeforeInstallAction(saveLicense: true);
    }

    /// <summary>
    /// Returns 0 on success, -1 for an exception outside the inner blocks, and one code per failing
    /// step: 26003 deleting the old folder, 26004 creating it, 26005 creating shares, 26006 writing
    /// the client xml. Each failing step returns at once, so later steps are skipped.
    /// </summary>
    public override int ExecuteBeforeInstallAction(bool saveLicense)
    {
      // The settings XML is written first, for every bundle and behavior, before any step that can
      // return early.
      new XmlParser(_settings).WriteSettingsXml();
      // Skipped only for UpdateInSameLocation; every other behavior rescues the fairuse data.
      if(_installationBehavior != InstallationBehavior.UpdateInSameLocation)
        _bootstrapperApplication.RescueFairuse();

      try
      {
        // Both demo viewer bundles skip all network steps and return 0.
        if ((_bundleTag != BundleTag.DemoViewer) && (_bundleTag != BundleTag.DemoKireno))
        {
          int networkSetup;
          // TryParse leaves networkSetup at 0 for a non-numeric Setup value, so that value means
          // no netsetup folder; a null Setup value throws in ToString and ends in the outer catch
          // with -1.
          int.TryParse(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), out networkSetup);

          // ServerClientDemo is not part of this test, so that bundle gets no netsetup folder
          // here.
          if ((_bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClient))
          {
            if (networkSetup == 1)
            {
              // The Netsetup value is reset from the configuration each time, read back and
              // stripped of quotes so the path works with the Directory APIs.
              _settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup), BootstrapperConfiguration.Instance.NetSetupPath);
              string netsetupPath = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup)).ToString();
              netsetupPath = netsetupPath.Replace("\"", "");
              string installationDir = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Installationdir)).ToString();
              installationDir = installationDir.Replace("\"", "");

              InstallationEngine.Log(LogLevel.Standard, "Netsetup folder: " + netsetupPath);
              // The engine gets the path wrapped in quotes again: C:\App\netsetup becomes
              // "C:\App\netsetup", while the local code keeps the unquoted form.
              InstallationEngine.SetVariable(HelperClass.GetEnumValue(SettingsVariable.Netsetup), "\"" + netsetupPath + "\"");

              // Always delete the old netsetup folder
              try
              {
                // Attributes are cleared first because a recursive Directory.Delete throws on
                // read-only files; a failure here returns 26003 before anything is created.
                if (Directory.Exists(netsetupPath))
                {
                  InstallationEngine.Log(LogLevel.Standard, "Delete old netsetup folder");
                  RemoveWritePotection(netsetupPath);
                  Directory.Delete(netsetupPath, recursive: true);
                }
              }
              catch (Exception ex)
              {
                InstallationEngine.Log(LogLevel.Error, "Error in delete netsetup: " + ex.Message);
                return 26003;
              }
              try
              {
                // CreateDirectory does nothing if the folder already exists, so this step only
                // fails on access or path errors.
                Directory.CreateDirectory(netsetupPath);
              }
              catch (Exception ex)
              {
                InstallationEngine.Log(LogLevel.Error, "Error in create netsetup folder: " + ex.Message);
                return 26004;
              }
              // With NoInstallation the folder and client xml are still prepared, but no shares
              // are created.
              if (_installationBehavior != InstallationBehavior.NoInstallation)
              {
                try
                {
                  string networkShare = BootstrapperConfiguration.Instance.NetworkShare;
                  // If the data share already exists and is not shared with the account "Jeder",
                  // only the setup share is created; in every other case both the setup share and
                  // a data share on the installation directory are created.
                  if (UncPath.IsShared(networkShare) && !UncPath.IsSharedWith(networkShare, "Jeder"))
                  {
                    InstallationEngine.Log(LogLevel.Standard, "Creating network share for installation dir.");
                    CreateNetworkShare(netsetupPath);
                  }
                  else
                  {
                    InstallationEngine.Log(LogLevel.Standard, "Creating network shares.");
                    CreateNetworkShare(netsetupPath, installationDir);
                  }
                }
                catch (Exception ex)
                {
                  InstallationEngine.Log(LogLevel.Error, "Error in create network share: " + ex.Message);
                  return 26005;
                }
              }
              // Client config is written only when the configuration asks for it; WriteClientXml
              // creates the folder again, which has no effect since it exists.
              if (BootstrapperConfiguration.Instance.WriteClientConfig)
              {
                try
                {
                  WriteClientXml(netsetupPath);
                }
                catch (Exception ex)
                {
                  InstallationEngine.Log(LogLevel.Error, "Error in write client xml: " + ex.Message);
                  return 26006;
                }
              }
            }
          }            
        }
      }
      catch (Exception ex)
      {
        // Catches anything thrown outside the inner try blocks, for example a null setting value
        // or a failing WriteSettingsXml.
        InstallationEngine.Log(LogLevel.Error, "Error in ExecuteBeforeInstallAction: " + ex.Message);
        return -1;
      }
      return 0;
    }

    public override int ExecuteBeforeUninstallAction()
    {
      // Cleared for all four server variants, regardless of the Setup value.
      if (_bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerClient || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClientDemo)
      {
        InstallationEngine.SetVariable(HelperClass.GetEnumValue(SettingsVariable.InstDirReplaced), string.Empty);
      }

      // Returns 1 when IsServer holds and 0 otherwise; the meaning of 1 is up to the caller.
      if (IsServer)
      {
        return 1;
      }
      return 0;
    }

    /// <summary>
    /// Unlike the install path this keeps an existing netsetup folder, creates no shares and has no
    /// try blocks, so exceptions reach the caller; when nothing throws it returns 0.
    /// </summary>
    public override int ExecuteBeforeRepairAction()
    {
      if (_bundleTag != BundleTag.DemoViewer && _bundleTag != BundleTag.DemoKireno)
      {
        int networkSetup;
        int.TryParse(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), out networkSetup);

        if ((_bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClient)
          && networkSetup == 1)
        {
          _settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup), BootstrapperConfiguration.Instance.NetSetupPath);
          string netsetupPath = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup)).ToString();
          netsetupPath = netsetupPath.Replace("\"", "");
          InstallationEngine.Log(LogLevel.Standard, "Netsetup folder: " + netsetupPath);
          InstallationEngine.SetVariable(HelperClass.GetEnumValue(SettingsVariable.Netsetup), "\"" + netsetupPath + "\"");
          // Create if not exists
          if (!Directory.Exists(netsetupPath))
          {
            Directory.CreateDirectory(netsetupPath);
          }
          if (BootstrapperConfiguration.Instance.WriteClientConfig)
          {
            WriteClientXml(netsetupPath);
          }
        }
      }
      return 0;
    }

    /// <summary>
    /// With an empty dataDir only the setup share is made. The setup share covers the parent of the
    /// netsetup folder: netsetupPath C:\App\netsetup shares C:\App under NetworkShareSetup.
    /// </summary>
    private void CreateNetworkShare(string netsetupPath, string dataDir = "")
    {
      // A negative NetworkUser skips everything here, including the UNC variable and the registry
      // changes.
      if (BootstrapperConfiguration.Instance.NetworkUser >= 0)
      {
        NativeMethods.AddNetShare(Directory.GetParent(netsetupPath).ToString(), BootstrapperConfiguration.Instance.NetworkShareSetup, "tallatix netzwerk freigabe", 4, 0);
        if (!string.IsNullOrWhiteSpace(dataDir))
        {
          NativeMethods.AddNetShare(dataDir, BootstrapperConfiguration.Instance.NetworkShare, "tallatix netzwerk freigabe", 4, 0);
        }
        try
        {
          // "as string" gives null for a non-string value. Example: hostname SRV and share Data
          // give \\SRV\Data; a null hostname gives \\\Data.
          string hostname = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Network)) as string;
          string uncPath = @"\\" + hostname + @"\" + BootstrapperConfiguration.Instance.NetworkShare;
          InstallationEngine.SetVariable(HelperClass.GetEnumValue(SettingsVariable.Nethost), uncPath);
          InstallationEngine.Log(LogLevel.Standard, "UNC data path: " + uncPath);
        }
        catch
        {
          // Failure is only logged; the method still goes on to the registry step.
          InstallationEngine.Log(LogLevel.Standard, "Could not set UNC data path.");
        }

        // Runs after the shares exist and writes both configured share names into
        // NullSessionShares.
        WriteShareAccessRegistryKeys();
      }
    }

    public override void ExecuteIfInstallationError()
    {
      InstallationEngine.Log(LogLevel.Standard, "ExecuteIfInstallationError reached");
      // Client bundles never remove the netsetup folder; all other bundles remove it on failure.
      if (_bundleTag != BundleTag.Client)
        DeleteNetsetupPath();
    }

    public override int ExecuteAfterInstallAction()
    {
      return ExecuteAfterInstallAction(true);
    }

    /// <summary>
    /// Steps run in order: install location and fairuse registry values, fairuse restore, license,
    /// feedback, push update, line registration and hiding old clients. A failed license save
    /// returns 26001 and skips every later step.
    /// </summary>
    public override int ExecuteAfterInstallAction(bool saveLicense)
    {
      InstallationEngine.Log(LogLevel.Standard, "reached execute after install action in TallatixUI MainWindow.");

      _bootstrapperApplication.WriteInstallLocationRegKey();
      _bootstrapperApplication.RestoreFairuse();

      InstallationEngine.Log(LogLevel.Standard, "Write Regkeys for Fairusepath and ProductId");
      _bootstrapperApplication.WriteFairuseRegKeys();

      InstallationEngine.Log(LogLevel.Standard, "ExecuteAfterInstallAction");

      // license
      if (BootstrapperConfiguration.Instance.NeedsLicense && saveLicense)
      {
        InstallationEngine.Log(LogLevel.Standard, "License needed.");
        if (!SaveLicense())
        {
          return 26001;
        }
      }
      // SaveLicense fills both values, so feedback is sent right after a successful save; values
      // set earlier in the session also qualify.
      if (!string.IsNullOrEmpty(_settings.Update20SerialNumber) && !string.IsNullOrEmpty(_settings.Update20MaterialNumber))
      {
        SendUpdate21Feedback(_settings.Update20SerialNumber, _settings.Update20MaterialNumber, _settings.WixBundleVersion);
      }

      // Client bundles with Setup 2 push an update; int.Parse throws on a non-numeric Setup value,
      // and nothing in this method catches it.
      if (_bundleTag == BundleTag.Client && int.Parse(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), CultureInfo.InvariantCulture) == 2)
      {
        _bootstrapperApplication.PushUpdate();
      }

      // ServerClientDemo is not part of this test, so it gets no line registration or push file.
      if (_bundleTag == BundleTag.Viewer || _bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClient)
      {
        // register client_package
        RegisterLine();

        // write client package path for needed clients
        if (int.Parse(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), CultureInfo.InvariantCulture) == 1)
        {
          // Same Setup == 1 test that ExecuteBeforeInstallAction uses to build the netsetup
          // folder.
          _bootstrapperApplication.WritePushFile();
        }

        // optional settings
        _bootstrapperApplication.SetNetsetupAccess();
      }

      // Old client entries are changed only for the three update behaviors, never for a fresh
      // install.
      if (_bundleTag == BundleTag.Viewer || _bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClient)
      {
        if (_installationBehavior == InstallationBehavior.UpdateFromParallelSetup
          || _installationBehavior == InstallationBehavior.UpdateFromBootstrapper
          || _installationBehavior == InstallationBehavior.UpdateInSameLocation)
        {
          HideOldClientInARP();
        }
      }
      return 0;
    }

    public override int ExecuteAfterRepairAction()
    {
      InstallationEngine.Log(LogLevel.Standard, "reached execute after repair action in TallatixUI MainWindow.");
      InstallationEngine.Log(LogLevel.Standard, "BundleTag is: " + _bundleTag);

      // Repeats the registration part of ExecuteAfterInstallAction without license, fairuse or
      // feedback steps, so a repair rewrites the line entry and push file.
      if (_bundleTag == BundleTag.Viewer || _bundleTag == BundleTag.Server || _bundleTag == BundleTag.ServerDemo || _bundleTag == BundleTag.ServerClient)
      {
        // register client_package
        RegisterLine();

        // write client package path for needed clients
        if (int.Parse(_settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Setup)).ToString(), CultureInfo.InvariantCulture) == 1)
        {
          _bootstrapperApplication.WritePushFile();
        }

        // optional settings
        _bootstrapperApplication.SetNetsetupAccess();
      }

      return 0;
    }

    public override void ExecuteAfterUninstallAction()
    {
      InstallationEngine.Log(LogLevel.Standard, "ExecuteAfterUninstallAction reached");
      // DeleteNetsetupPath runs before DeleteFromPush and resets the Netsetup setting from
      // configuration, which DeleteFromPush then reads to find the push file.
      if (_bundleTag != BundleTag.Client)
        DeleteNetsetupPath();
      InstallationEngine.Log(LogLevel.Standard, "call deletelineregistration");
      // Swallows its own exceptions, so DeleteFromPush still runs when deregistration fails.
      DeleteLineRegistration();
      DeleteFromPush();
    }

    #region Other Methods
    /// <summary>
    /// Only a local folder is deleted; a path starting with \\ is a UNC path and is kept. Deletion
    /// errors are logged and not rethrown, so error handling and uninstall go on.
    /// </summary>
    private void DeleteNetsetupPath()
    {
      _settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup),BootstrapperConfiguration.Instance.NetSetupPath);
      string netsetupPath = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup)).ToString();
      netsetupPath = netsetupPath.Replace("\"", "");
      InstallationEngine.Log(LogLevel.Standard, "netsetup folder: " + netsetupPath);
      //Do not delete local shared netsetup path
      if (Directory.Exists(netsetupPath) && !netsetupPath.StartsWith(@"\\"))
      {
        InstallationEngine.Log(LogLevel.Standard, "Delete netsetup folder");
        RemoveWritePotection(netsetupPath);
        try
        {
          Directory.Delete(netsetupPath, true);
        }
        catch (Exception ex)
        {
          InstallationEngine.Log(LogLevel.Error, "Error in delete netsetup: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// Sets Normal on each file of this folder, then recurses into subfolders; folder attributes
    /// are left as they are. Each level catches its own exceptions, so a failure inside one
    /// subfolder does not stop its siblings.
    /// </summary>
    private void RemoveWritePotection(string folder)
    {
      try
      {
        DirectoryInfo dir = new DirectoryInfo(folder);
        foreach (FileInfo subDir in dir.EnumerateFiles())
        {
          subDir.Attributes = FileAttributes.Normal;
        }
        foreach (DirectoryInfo subDir in dir.EnumerateDirectories())
        {
          RemoveWritePotection(subDir.FullName);
        }
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, "Exception when removing write protection. Exception: " + ex.Message);
      }
    }

    /// <summary>
    /// The push file sits in a payload folder beside the netsetup folder: netsetup C:\App\netsetup
    /// gives C:\App\payload\client_package.xml. With no PushInfoNode or no file, nothing happens.
    /// </summary>
    private void DeleteFromPush()
    {
      InstallationEngine.Log(LogLevel.Standard, "removing product from push file...");
      XmlNode pushNode = BootstrapperConfiguration.Instance.PushInfoNode;
      if (pushNode != null)
      {
        string netsetupPath = _settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.Netsetup)).ToString().Replace("\"","");
        string filePath = Path.Combine(Path.Combine(Directory.GetParent(netsetupPath).ToString(), "payload"), "client_package.xml");
        if (File.Exists(filePath))
        {
          InstallationEngine.Log(LogLevel.Standard, "push file found: " + filePath);
          XmlDocument doc = new XmlDocument();
          doc.Load(filePath);
          XmlElement root = doc.DocumentElement;
          if (root != null)
          {
            // A single child is taken as this product's entry without checking its name, so the
            // whole file is removed.
            if (root.ChildNodes.Count == 1)
            {
              InstallationEngine.Log(LogLevel.Standard, "only one entry found, delete whole push file");
              File.Delete(filePath);
              InstallationEngine.Log(LogLevel.Standard, "push file deleted");
            }
            else if (pushNode.Attributes != null)
            {
              // The name attribute of PushInfoNode is inserted into the XPath between single
              // quotes to find the matching package element.
              string attribute = pushNode.Attributes["name"].Value;
              string xpath = "//package[@name='" + attribute + @"']";
              XmlNode node = doc.SelectSingleNode(xpath);
              if (node != null)
              {
                InstallationEngine.Log(LogLevel.Standard, "remove package from push file");
                XmlNode parentNode = node.ParentNode;
                if (parentNode != null)
                {
                  parentNode.RemoveChild(node);
                  doc.Save(filePath);
                }
                InstallationEngine.Log(LogLevel.Standard, "package removed");
              }
              else
              {
                InstallationEngine.Log(LogLevel.Error, "failed to find package in push file.");
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Cross-links the bundle and its line under the uninstall key: the line key gets
    /// SystemComponent=1 and a value named after the provider key that holds the bundle name; the
    /// provider key gets Line and LineName. Several bundles of one line add values to the same line
    /// key.
    /// </summary>
    private static void RegisterLine()
    {
      try
      {
        InstallationEngine.Log(LogLevel.Standard, "started line registration");
        string bundleProviderKey = InstallationEngine.GetVariable("WixBundleProviderKey").ToString();
        string lineName = InstallationEngine.GetVariable("Line").ToString();
        // The Line variable names an entry in LineGuids; format "B" gives a braced Guid. An
        // unknown line name throws, which the catch below logs.
        string lineGuid = ScoutSettings.Instance.LineGuids[lineName].ToString("B");
        string bundleName = InstallationEngine.GetVariable("WixBundleName").ToString();

        InstallationEngine.Log(LogLevel.Standard, "lineGuid: " + lineGuid + ", lineName: " + lineName + ", bundleProviderKey: " + bundleProviderKey + ", bundleName: " + bundleName);

        // Registry32 opens the WOW6432Node view on 64-bit Windows, the same view
        // DeleteLineRegistration and HideOldClientInARP use.
        using (RegistryKey libm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
          using (RegistryKey software = libm.OpenSubKey(@"software\microsoft\windows\currentversion\uninstall\", true))
          {
            if (software != null)
            {
              bool lineKeyExists = false;
              bool bundleKeyExists = false;
              // Names are compared case-insensitively, like registry key names; the flags decide
              // whether each key is opened for writing or created.
              foreach (string subkey in software.GetSubKeyNames())
              {
                if (String.Compare(lineGuid, subkey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                  lineKeyExists = true;
                  InstallationEngine.Log(LogLevel.Standard, "Uninstall key lineGuid alredy exists");
                }
                if (String.Compare(bundleProviderKey, subkey, StringComparison.OrdinalIgnoreCase) == 0)
                {
                  bundleKeyExists = true;
                  InstallationEngine.Log(LogLevel.Standard, "Uninstall key bundleProviderKey alredy exists");
                }
              }
              // CreateSubKey also opens an existing key, so the flags change only which call is
              // made and what is logged.
              using (RegistryKey line = lineKeyExists ? software.OpenSubKey(lineGuid, true) : software.CreateSubKey(lineGuid))
              {
                if (line != null)
                {
                  line.SetValue("SystemComponent", 1);
                  line.SetValue(bundleProviderKey, bundleName);
                  InstallationEngine.Log(LogLevel.Standard, "wrote line keys");
                }
              }
              using (RegistryKey provider = bundleKeyExists ? software.OpenSubKey(bundleProviderKey, true) : software.CreateSubKey(bundleProviderKey))
              {
                if (provider != null)
                {
                  provider.SetValue("Line", lineGuid);
                  provider.SetValue("LineName", lineName);
                  InstallationEngine.Log(LogLevel.Standard, "wrote bundle provider keys");
                }
              }
            }
          }
        }
        InstallationEngine.Log(LogLevel.Standard, "finished line registration");
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, ex.Message);
      }
    }

    /// <summary>
    /// Mirror of RegisterLine: removes only the values it wrote and leaves both keys in place.
    /// Missing values are ignored because throwOnMissingValue is false.
    /// </summary>
    private static void DeleteLineRegistration()
    {
      try
      {
        InstallationEngine.Log(LogLevel.Standard, "started line deregistration");
        string bundleProviderKey = InstallationEngine.GetVariable("WixBundleProviderKey").ToString();
        string lineName = InstallationEngine.GetVariable("Line").ToString();
        string lineGuid = ScoutSettings.Instance.LineGuids[lineName].ToString("B");
        string bundleName = InstallationEngine.GetVariable("WixBundleName").ToString();
        InstallationEngine.Log(LogLevel.Standard, "lineGuid: " + lineGuid + ", lineName: " + lineName + ", bundleProiderKey: " + bundleProviderKey + ", bundleName: " + bundleName);

        using (RegistryKey libm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
          using (RegistryKey software = libm.OpenSubKey(@"software\microsoft\windows\currentversion\uninstall\", true))
          {
            if (software != null)
            {
              using (RegistryKey line = software.OpenSubKey(lineGuid, true))
              {
                if (line != null)
                {
                  line.DeleteValue("SystemComponent", false);
                  line.DeleteValue(bundleProviderKey, false);
                  InstallationEngine.Log(LogLevel.Standard, "removed line keys");
                }
              }
              using (RegistryKey provider = software.OpenSubKey(bundleProviderKey, true))
              {
                if (provider != null)
                {
                  provider.DeleteValue("Line", false);
                  provider.DeleteValue("LineName", false);
                  InstallationEngine.Log(LogLevel.Standard, "removed bundle provider keys");
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, ex.Message);
      }
    }

    /// <summary>
    /// Sets Lsa everyoneincludesanonymous to 1 and makes sure NullSessionShares lists both
    /// configured share names. Every exception is logged and swallowed, so CreateNetworkShare never
    /// fails because of this step.
    /// </summary>
    private static void WriteShareAccessRegistryKeys()
    {
      string netsetupShareName = BootstrapperConfiguration.Instance.NetworkShareSetup;
      string dataShareName = BootstrapperConfiguration.Instance.NetworkShare;

      try
      {
        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
          using (RegistryKey everyoneincludesanonymousKey = key.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa", true))
          {
            if (everyoneincludesanonymousKey != null)
            {
              everyoneincludesanonymousKey.SetValue("everyoneincludesanonymous", 1);
              InstallationEngine.Log(LogLevel.Standard, "successfully set registry value SYSTEM\\CurrentControlSet\\Control\\Lsa\\everyoneincludesananoymous to 1");
            }
          }
          using (RegistryKey nullsessionshares = key.OpenSubKey(@"SYSTEM\CurrentControlSet\services\LanmanServer\Parameters", true))
          {
            if (nullsessionshares != null)
            {
              object oldNullSessionShares = nullsessionshares.GetValue("NullSessionShares");
              if (oldNullSessionShares == null)
              {
                InstallationEngine.Log(LogLevel.Standard, "registry value SYSTEM\\CurrentControlSet\\services\\LanmanServer\\Parameters\\NullSessionShares does not exist");
                nullsessionshares.SetValue("NullSessionShares", new[] { netsetupShareName, dataShareName }, RegistryValueKind.MultiString);
                InstallationEngine.Log(LogLevel.Standard, "successfully created registry value SYSTEM\\CurrentControlSet\\services\\LanmanServer\\Parameters\\NullSessionShares");
              }
              else
              {
                InstallationEngine.Log(LogLevel.Standard, "registry value SYSTEM\\CurrentControlSet\\services\\LanmanServer\\Parameters\\NullSessionShares does already exist");
                // The cast expects a multi-string value; any other kind throws and is logged by
                // the catch.
                string[] oldValues = (string[])oldNullSessionShares;

                bool netsetupShareExists = false, dataShareExists = false;
                foreach (string value in oldValues)
                {
                  if (string.Compare(value, netsetupShareName, StringComparison.OrdinalIgnoreCase) == 0)
                    netsetupShareExists = true;
                  if (string.Compare(value, dataShareName, StringComparison.OrdinalIgnoreCase) == 0)
                    dataShareExists = true;
                }

                if (dataShareExists && netsetupShareExists)
                  return;

                InstallationEngine.Log(LogLevel.Standard, "NullSessionShares already contains data share? " + dataShareExists.ToString());
                InstallationEngine.Log(LogLevel.Standard, "NullSessionShares already contains netsetup share? " + netsetupShareExists.ToString());
                // One extra slot if exactly one name is missing (XOR), two if both are missing.
                // Example: old {A} with the data share missing gives length 2 and the result
                // {data, A}; missing names go first, then the old values in order.
                string[] newArray = new string[(dataShareExists ^ netsetupShareExists) ? oldValues.Length + 1 : oldValues.Length + 2];
                int i = 0;
                if (!dataShareExists)
                {
                  newArray.SetValue(dataShareName, i);
                  i++;
                }
                if (!netsetupShareExists)
                {
                  newArray.SetValue(netsetupShareName, i);
                  i++;
                }
                oldValues.CopyTo(newArray, i);

                nullsessionshares.SetValue("NullSessionShares", newArray, RegistryValueKind.MultiString);
                InstallationEngine.Log(LogLevel.Standard, "successfully updated registry value SYSTEM\\CurrentControlSet\\services\\LanmanServer\\Parameters\\NullSessionShares");
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, ex.Message);
      }
    }

    /// <summary>
    /// Write clientconfig xml for automatic update
    /// </summary>
    private static void WriteClientXml(string netsetupPath)
    {
      // Builds clientconfig with one serverinfo element holding the machine name, the data share
      // name and a UNC data path: machine SRV and share Data give datadir \\SRV\Data. An existing
      // clientconfig.xml in netsetupPath is overwritten, and the folder is created if missing.
      XmlDocument xmlDoc = new XmlDocument();
      string serverName = Environment.MachineName;
      string networkShare = BootstrapperConfiguration.Instance.NetworkShare;
      XmlNode configNode = xmlDoc.CreateElement("clientconfig");
      XmlNode serverNode = xmlDoc.CreateElement("serverinfo");
      XmlAttribute attribute = xmlDoc.CreateAttribute("servername");
      attribute.InnerText = serverName;
      serverNode.Attributes.Append(attribute);
      attribute = xmlDoc.CreateAttribute("networkshare");
      attribute.InnerText = networkShare;
      serverNode.Attributes.Append(attribute);
      attribute = xmlDoc.CreateAttribute("datadir");
      attribute.InnerText = Path.Combine(@"\\" + serverName, networkShare);
      serverNode.Attributes.Append(attribute);
      configNode.AppendChild(serverNode);
      xmlDoc.AppendChild(configNode);

      Directory.CreateDirectory(netsetupPath);
      xmlDoc.Save(Path.Combine(netsetupPath, "clientconfig.xml"));
    }

    /// <summary>
    /// Errors are logged at Standard level and swallowed, so a failed feedback call does not change
    /// the install result.
    /// </summary>
    public void SendUpdate21Feedback(string update20Serialnumber, string materialNumber, string version)
    {
      try
      {
        SetupFeedbackHandler.NotifyUpdate21(update20Serialnumber, materialNumber, version);
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Standard, "Error in method SendUpdate21Feedback occured: " + ex.Message);
      }
    }

    /// <summary>
    /// Returns true also when nothing is saved, for an empty key or the key "0". Returns false when
    /// saving the license or setting the serial number throws; an ArgumentException while finding
    /// the material number is tolerated, since the serial number is set by then.
    /// </summary>
    public override bool SaveLicense()
    {
      try
      {
        InstallationEngine.Log(LogLevel.Standard, "Try to save license.");
        string licenseKey = _settings.GetSerial();
        // If the key is empty or the empty key, exit to prevent the registry from containing the empty key
        if (string.IsNullOrEmpty(licenseKey) || string.Compare(licenseKey, "0", StringComparison.OrdinalIgnoreCase) == 0)
          return true;
        InstallationEngine.Log(LogLevel.Debug, "LicenseKey length: " + licenseKey.Length);
        string licensePath = BootstrapperConfiguration.Instance.FairusePath;
        // Placeholders in FairusePath are resolved by ReplaceVariables, then quotes are stripped
        // so the value is a plain path.
        licensePath = _settings.ReplaceVariables(licensePath).Replace("\"", "");
        InstallationEngine.Log(LogLevel.Standard, "Replaced license path: " + licensePath);

        LicenseHandler.SaveLicense(licenseKey, licensePath);
        // Setting these two values makes ExecuteAfterInstallAction send the update feedback right
        // after this call.
        _settings.Update20SerialNumber = licenseKey;
        InstallationEngine.Log(LogLevel.Standard, "Serialnumber for Feedback set successfully.");

        try
        {
          _settings.Update20MaterialNumber = Common.ConfigurationManager.Utilities.MaterialNumberHelper.GetMaterialNumber(licenseKey);
          InstallationEngine.Log(LogLevel.Standard, "Materialnumber for Feedback set to " + _settings.Update20MaterialNumber + " for Feedback.");
        }         
        catch (ArgumentException ex)
        {
          InstallationEngine.Log(LogLevel.Standard, "Error setting Materialnumber for Feedback. " + ex.Message);
        }

        return true;
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, "Exception when saving license. LicenseException: " + ex);
        InstallationEngine.Log(LogLevel.Error, "Exception when saving license. Stacktrace: " + ex.StackTrace);
        InstallationEngine.Log(LogLevel.Error, "Exception when saving license. InnerException: " + ex.InnerException);
        return false;
      }
    }

    /// <summary>
    /// Scans each uninstall entry in the 32-bit view and sets WindowsInstaller=1 on entries whose
    /// DisplayName contains "CLIENT" in any case together with either a fixed word in any case or
    /// "2014". An entry without DisplayName throws in ToString and is skipped by the inner catch,
    /// so the scan continues.
    /// </summary>
    private static void HideOldClientInARP()
    {
      try
      {
        using (RegistryKey libm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
          using (RegistryKey software = libm.OpenSubKey(@"software\microsoft\windows\currentversion\uninstall\", true))
          {
            if (software != null)
            {
              foreach (string subkey in software.GetSubKeyNames())
              {
                try
                {
                  using (RegistryKey product = software.OpenSubKey(subkey, true))
                  {
                    if (product != null)
                    {
                      string productName = product.GetValue("DisplayName").ToString();
                      if (productName.ToUpperInvariant().Contains("LOHNAUSKUNFT") && productName.ToUpperInvariant().Contains("CLIENT"))
                      {
                        InstallationEngine.Log(LogLevel.Standard, "Hide client bundle in ARP: " + productName);
                        product.SetValue("WindowsInstaller", 1, RegistryValueKind.DWord);
                      }
                      else if (productName.Contains("2014") && productName.ToUpperInvariant().Contains("CLIENT"))
                      {
                        InstallationEngine.Log(LogLevel.Error, "Hide client bundle in ARP: " + productName);
                        product.SetValue("WindowsInstaller", 1, RegistryValueKind.DWord);
                      }
                    }
                  }
                }
                catch (Exception)
                {
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        InstallationEngine.Log(LogLevel.Error, "Unable to remove bundle from ARP. " + ex);
      }
    }
    #endregion

    #region Window Event Handler
    // Rectangle leftmousebutton down so Main Window can be moved by clicking on the top rectangle
    private void RectangleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // DragMove only works while the left mouse button is pressed, which holds inside this
      // handler.
      DragMove();
    }

    private void CloseButtonClick(object sender, RoutedEventArgs e)
    {
      // The custom close button goes through the same confirmation path as the window Closing
      // event.
      OnCancelRequest();
    }

    private void MainWindowClosing(object sender, CancelEventArgs e)
    {
      // Closing goes through on the success or error page or when DirectlyCloseOnX is set;
      // otherwise it is cancelled and the cancel dialog is shown. Children[0] needs a page in the
      // frame, so SetFirstPage must have shown one.
      if (!Equals(pageFrame.Children[0], InstallationSuccessPage) && !Equals(pageFrame.Children[0], InstallationErrorPage) && !DirectlyCloseOnX)
      {
        // If installation is currently not finished, the close request is canceled and the cancle page will appear.
        e.Cancel = true;
        OnCancelRequest();
      }
    }

    /// <summary>
    /// Restores a minimized window first, so any dialog is visible. With the engine running it
    /// returns at once without a dialog; on a finish page or with DirectlyCloseOnX it finishes;
    /// otherwise it asks and, on Yes, cancels and shows the error page.
    /// </summary>
    private void OnCancelRequest()
    {
      WindowState = WindowState.Normal;

      // exit if the installation thread is running to prevent a "cannot cancel active setups" exception
      if (InstallationEngine.IsRunning)
      {
        return;
      }

      if (Equals(pageFrame.Children[0], InstallationSuccessPage) || Equals(pageFrame.Children[0], InstallationErrorPage) || DirectlyCloseOnX)
      {
        // If success or failure page is shown the installation will be finished.
        Finish();
      }
      else
      {
        MessageBox msgBox;
        // The message key follows the state: an update in progress, maintenance mode, then the
        // current action. Example: a Repair outside maintenance gives "CancelDialogRepair"; an
        // unknown action gives "CancelDialog".
        if (InstallationEngine.IsRunning && InstallationEngine.CurrentAction == LaunchAction.Install
          && (_installationBehavior == InstallationBehavior.UpdateFromParallelSetup
            || _installationBehavior == InstallationBehavior.UpdateFromBootstrapper
            || _installationBehavior == InstallationBehavior.UpdateInSameLocation))
        {
          msgBox = new MessageBox(InstallationModel, "Remark", "CancelDialogUpdateInProgress", true, "Yes", "No");
        }
        else 
        {
          if (InstallationEngine.InstallationMode == InstallationMode.Maintenance && !InstallationEngine.IsRunning)
          {
            msgBox = new MessageBox(InstallationModel, "Remark", "CancelDialog", true, "Yes", "No");
          }
          else
          {
            string cancelDialogText;
            switch (InstallationEngine.CurrentAction)
            {
              case LaunchAction.Uninstall:
                cancelDialogText = "CancelDialogUninstall";
                break;
              case LaunchAction.Repair:
                cancelDialogText = "CancelDialogRepair";
                break;
              case LaunchAction.Install:
                cancelDialogText = "CancelDialogInstall";
                break;
              default:
                cancelDialogText = "CancelDialog";
                break;
            }
            msgBox = new MessageBox(InstallationModel, "Remark", cancelDialogText, true, "Yes", "No");
          }
        }

        // The overlay covers the window while the modal dialog blocks, and is hidden again after
        // any answer.
        FadeoutRectangle.Visibility = Visibility.Visible;
        msgBox.ShowDialog(); // Blocking
        if (msgBox.DialogResult != null && (bool)msgBox.DialogResult)
        {
          InstallationEngine.Log(LogLevel.Standard, "Cancel Dialog confirmed. Running = " + InstallationEngine.IsRunning);
          if (!InstallationEngine.IsRunning)
          {
            InstallationEngine.Cancel();
            // The error page replaces the current one on the UI thread; maintenance mode sets the
            // message without an action, other modes pass CurrentAction so the text matches the
            // cancelled action.
            Dispatcher.Invoke(new Action(() =>
            {
              pageFrame.Children.Clear();
              if (InstallationEngine.InstallationMode == InstallationMode.Maintenance)
              {
                _installationErrorPage.SetErrorMessage(1602);
              }
              else
              {
                _installationErrorPage.SetErrorMessage(1602, InstallationEngine.CurrentAction);
              }
              pageFrame.Children.Add(_installationErrorPage);
            }));
          }
          else
          {
            InstallationEngine.Cancel();
          }
        }
        FadeoutRectangle.Visibility = Visibility.Hidden;
      }
    }

    private void MinimizeButtonClick(object sender, RoutedEventArgs e)
    {
      // Minimizing cancels nothing; OnCancelRequest sets the state back to Normal before it shows
      // any dialog.
      WindowState = WindowState.Minimized;
    }
    #endregion
  }
}
