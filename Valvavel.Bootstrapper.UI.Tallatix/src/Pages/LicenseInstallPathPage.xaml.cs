/*
 * Runs a WPF installer page where the user accepts a license and picks either the default or
 * custom program and data directories. The constructor loads both directories from Settings into
 * two text blocks, disables path buttons according to the bundle tag and installation behavior,
 * and wires radio button and visibility handlers. Picking a folder, switching radio buttons or
 * ticking the license box all run Validate. Validate checks the paths through ValidatePath and
 * then disk space through ValidateDiskSpace, recording the first failure in the shared _pathError
 * field. SetErrorMsg turns that field into a message and a border highlight, and the success and
 * failure handlers enable or disable the right-hand button.
 */
using Valvavel.Bootstrapper.Engine;
using static Valvavel.Bootstrapper.Engine.Disk;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.Controls;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Valvavel.Bootstrapper.UI.Tallatix.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// Interaction logic for LicenseInstallPathPage.xaml
    /// </summary>
    public partial class LicenseInstallPathPage
    {
        private readonly BundleTag _bundleTag;
        private readonly InstallationBehavior _installationBehavior;
        /// <summary>
        /// Last failure recorded by ValidatePath or ValidateDiskSpace; SetErrorMsg and
        /// OnValidationSuccess read it, so it must be set before either runs.
        /// </summary>
        private PathSelectionError _pathError = PathSelectionError.None;
        /// <summary>
        /// Set by Validate to pick which text box SetErrorMsg outlines; the program path wins if
        /// both flags could be set.
        /// </summary>
        private bool _errorOnProgramPath = false;
        private bool _errorOnDataPath = false;
        /// <summary>
        /// Allowed characters for the program path, passed to PathValidation.AreCharactersValid and
        /// GetInvalidCharactersUsedInPath.
        /// </summary>
        private const string ValidProgramPathCharacters = @"abcdefghijklmnopqrstuvwxyz0123456789 \(\)\+\.\-_\\:";
        private const string ValidDataPathCharacters = @"abcdefghijklmnopqrstuvwxyz0123456789 \(\)\+\.\-_\\:";
        /// <summary>
        /// Data-path set used for Standard bundle upgrades; it adds ä, ü, ö and ß to the plain
        /// data-path set.
        /// </summary>
        private const string ValidDataPathCharactersOnStdUpdate = @"abcdefghijklmnopqrstuvwxyz0123456789 äüö\(\)\+\.\-_\\:ß";
        /// <summary>
        /// Invalid characters found by the last data-path check; only refreshed in the branches
        /// that run a character check.
        /// </summary>
        private string[] _invalidCharactersUsedInDataPath;
        private string[] _invalidCharactersUsedInProgramPath;
        /// <summary>
        /// Filled through a ref argument by PathValidation.IsDirectOnRoot and substituted for
        /// $DriveName$ in the DirectOnRoot message.
        /// </summary>
        private string _rootDriveName;

        /// <summary>
        /// Initializes a new instance of the LicenseInstallPathPage class.
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="installationModel"></param>
        /// <param name="settings"></param>
        /// <param name="stateMachine"></param>
        public LicenseInstallPathPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, BundleTag bundleTag, InstallationBehavior installationBehavior)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            // The visibility flags are set before InitializeComponent so their values already
            // exist when the markup is loaded.
            InstallationEngine.Log(LogLevel.Verbose, "LicenceInstallPathPage .ctor");
            IsDataPathVisible = !BootstrapperConfiguration.Instance.HideDataPath;
            IsPathSelectionVisible = !BootstrapperConfiguration.Instance.HidePathSelection;
            InitializeComponent();
            _bundleTag = bundleTag;
            _installationBehavior = installationBehavior;
            // Must follow both InitializeComponent, which creates the buttons, and the field
            // assignments, because the rules read _bundleTag and _installationBehavior.
            EnableOrDisablePathSelection();
            try
            {
                // Quotes are stripped from the stored directories; if a setting value is null,
                // ToString throws, the error is logged and that label keeps its markup text.
                programPathLabel.Text = Settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.ProgramDir)).ToString().Replace("\"", "");
                dataPathLabel.Text = Settings.GetSettingValue(HelperClass.GetEnumValue(SettingsVariable.DataDir)).ToString().Replace("\"", "");
            }
            catch (NullReferenceException e)
            {
                InstallationEngine.Log(LogLevel.Error, "NullReferenceException in LicenseInstallPathPage.ctor: " + e);
            }
            // Handlers are attached only after the labels are filled, so a radio button checked by
            // the markup itself does not trigger validation here.
            IsVisibleChanged += LicensePageIsVisibleChanged;
            InstallPathOtherRadioButton.Checked += InstallPathOtherRadioButtonChecked;
            InstallPathDefaultRadioButton.Checked += InstallPathDefaultRadioButtonChecked;
            AcceptLicense = HelperClass.ReplaceHyperlinks(AcceptLicense, StringResource["AcceptLicense"], Settings, StringResource, HelperClass.HyperlinkEndQuarantineRequestNavigate, 1);
            RestyleHyperlink(AcceptLicense);
            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock, StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            // Removes the decoration from only the first inline of the hints text; other inlines
            // keep theirs.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
        }

        /// <summary>
        /// Recolors top-level Hyperlink inlines with the HyperlinkForegroundBrush resource and
        /// drops their underline; hyperlinks nested inside spans are not reached, and FindResource
        /// throws if the key is missing.
        /// </summary>
        private void RestyleHyperlink(TextBlock textBlock)
        {
            if (textBlock?.Inlines != null)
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
        /// <summary>
        /// Initializes the view.
        /// </summary>
        public override void Initialize()
        {
            InstallationEngine.Log(LogLevel.Verbose, "LicenceInstallPathPage Initializing");
            // Without a state machine no button or page name is set up.
            if (StateMachine != null)
            {
                if (StateMachine.HasPreviousPage(this))
                {
                    LeftButtonVisible = Visibility.Visible;
                    LeftButtonEnabled = true;
                    LeftButtonText = StringResource["Back"];
                    LeftButtonCommand = ViewModel.PreviousCommand;
                }
                else
                {
                    LeftButtonVisible = Visibility.Hidden;
                    LeftButtonEnabled = false;
                }

                if (StateMachine.HasNextPage(this))
                {
                    RightButtonVisible = Visibility.Visible;
                    // The right button starts disabled in both branches; only a later successful
                    // validation with the license box ticked enables it.
                    RightButtonEnabled = false;
                    RightButtonText = StringResource["Continue"];
                    RightButtonCommand = ViewModel.NextCommand;
                }
                else
                {
                    // On the last page the right button starts the installation instead of moving
                    // on.
                    RightButtonVisible = Visibility.Visible;
                    RightButtonEnabled = false;
                    RightButtonText = StringResource["Install"];
                    RightButtonCommand = ViewModel.InstallCommand;
                }

                // The title key depends on whether path selection is shown, so a page without path
                // choice gets its own name.
                SetPageName(IsPathSelectionVisible ? "PathPageName" : "NoPathPageName");
            }
        }

        /// <summary>
        /// Determines weither the page is to be shown in given circumstances.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override bool HasToBeShown(Settings settings)
        {
            if (settings == null)
            {
                // The page is shown for every run except one where StartLayoutInstallation is set.
                throw new ArgumentNullException(nameof(settings));
            }

            return !settings.StartLayoutInstallation;
        }

        public bool IsDataPathVisible { get; set; }

        public bool IsPathSelectionVisible { get; set; }

        /// <summary>
        /// Sets the action specific text.
        /// </summary>
        /// <param name="action"></param>
        public override void SetActionSpecificText(LaunchAction action)
        {
            // This method is intentionally left blank
        }

        /// <summary>
        /// Runs on both showing and hiding the page. With the custom option checked, the current
        /// label texts are stored as ProgramDir and DataDir; otherwise both settings are reset, so
        /// a custom path never survives switching back to default. For the ZfaConnect bundle
        /// DataDir is never written or reset.
        /// </summary>
        private void LicensePageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (InstallPathOtherRadioButton.IsChecked.GetValueOrDefault(false))
            {
                var programDir = programPathLabel.Text;
                Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.ProgramDir),
                    programDir);
                if (_bundleTag != BundleTag.ZfaConnect)
                {
                    var dataDir = dataPathLabel.Text;
                    Settings.SetSettingValue(HelperClass.GetEnumValue(SettingsVariable.DataDir),
                        dataDir);
                }
            }
            else
            {
                Settings.ResetSettingValue(SettingsVariable.ProgramDir);
                if (_bundleTag != BundleTag.ZfaConnect)
                {
                    Settings.ResetSettingValue(SettingsVariable.DataDir);
                }
            }
        }

        /// <summary>
        /// Disables buttons only; nothing here re-enables them. Example: an Upgrade of a
        /// Professional bundle disables the data button because the behavior is not Install, yet
        /// keeps the program button enabled.
        /// </summary>
        private void EnableOrDisablePathSelection()
        {
            if (_bundleTag == BundleTag.ZfaConnect || _installationBehavior != InstallationBehavior.Install)
            {
                dataPathButton.IsEnabled = false;
            }
            if (_installationBehavior == InstallationBehavior.ReinstallDefaultPath ||
                _installationBehavior == InstallationBehavior.UpgradeDefaultPath)
            {
                installationPathButton.IsEnabled = false;
            }
            // A Standard layout update with the same major version already installed also locks
            // the program directory.
            if (_bundleTag == BundleTag.StdLayoutUpdate && SystemCheck.IsStdInSameMajorInstalled())
            {
                installationPathButton.IsEnabled = false;
            }
        }

        private void InstallationPathButtonClick(object sender, RoutedEventArgs e)
        {
            PathSelection(programPathLabel);
        }

        private void DataPathButtonClick(object sender, RoutedEventArgs e)
        {
            PathSelection(dataPathLabel);
        }

        /// <summary>
        /// Replaces the label text with the folder returned by the base class's PathSelection, then
        /// revalidates at once so the button state and message follow the new path.
        /// </summary>
        private void PathSelection(TextBlock textblock)
        {
            textblock.Text = base.PathSelection(textblock.Text);

            if (Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }

        /// <summary>
        /// Validates the user input.
        /// </summary>
        public override bool Validate()
        {
            // Returns true when the paths are acceptable and disk space is sufficient or could not
            // be measured; the path checks run only for the custom option.
            InstallationEngine.Log(LogLevel.Verbose, "Entering the Validate method");
            // Starts as an empty result so SetErrorMsg still gets an object when a path check
            // fails and the disk check is skipped.
            var diskSpaceResult = new DiskSpaceResult();

            var result = true;
            // Both highlight flags are cleared every run so an earlier failure does not outline a
            // box that is now valid.
            _errorOnProgramPath = false;
            _errorOnDataPath = false;

            if (InstallPathOtherRadioButton.IsChecked.GetValueOrDefault(false))
            {
                var programDir = programPathLabel.Text;
                if (ValidatePath(programDir, true))
                {
                    var dataDir = dataPathLabel.Text;
                    // The data path is checked only after the program path passes and only while
                    // its button is enabled, so a disabled data button skips that check
                    // completely.
                    if (dataPathButton.IsEnabled && !ValidatePath(dataDir, false))
                    {
                        InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Datapath is not valid");
                        result = false;
                        _errorOnDataPath = true;
                    }
                }

                else
                {
                    InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Programpath is not valid");
                    result = false;
                    _errorOnProgramPath = true;
                }
            }

            if (result)
            {
                InstallationEngine.Log(LogLevel.Standard, "Program and/or datapath are valid.");
                // Disk space is checked even for the default option, using whatever the labels
                // currently show.
                result = ValidateDiskSpace(out diskSpaceResult);
            }
            if (!result)
            {
                SetErrorMsg(diskSpaceResult);
            }
            else if (_pathError == PathSelectionError.FreeOrRequiredSpaceCouldNotBeDetermined)
            {
                SetErrorMsg(diskSpaceResult);
            }
            else
            {
                InstallationEngine.Log(LogLevel.Standard, "LicencePathPage: Disk space check succeed");
            }
            return result;
        }

        /// <summary>
        /// Asks the engine's Disk for space on the program and data drives and checks system,
        /// install and data space in that order, returning at the first shortage. Example: enough
        /// system space but too little on the install drive gives NotEnoughSpaceOnInstallDrive and
        /// false, and the data drive is not reported.
        /// </summary>
        private bool ValidateDiskSpace(out DiskSpaceResult diskSpaceResult)
        {
            InstallationEngine.Log(LogLevel.Verbose, "Validating disk space");

            diskSpaceResult = InstallationModel.InstallationEngine.Disk.IsEnoughSpaceForInstallationAndData(programPathLabel.Text, dataPathLabel.Text);
            if (!diskSpaceResult.IsValid)
            {
                InstallationEngine.Log(LogLevel.Error, "Check required disk space failed");

                _pathError = PathSelectionError.FreeOrRequiredSpaceCouldNotBeDetermined;

                // An unmeasurable result does not block the user; it returns true and leaves only
                // the recorded state for the warning text.
                return true;
            }

            if ((!diskSpaceResult.EnoughSystemSpace))
            {
                InstallationEngine.Log(LogLevel.Error, "Check required disk space failed since not enough space on system drive");

                _pathError = PathSelectionError.NotEnoughSpaceOnSystemDrive;

                return false;
            }
            if (!diskSpaceResult.EnoughInstallSpace)
            {
                InstallationEngine.Log(LogLevel.Error, "Check required disk space failed since not enough space on install drive");

                _pathError = PathSelectionError.NotEnoughSpaceOnInstallDrive;

                return false;
            }

            if (!diskSpaceResult.EnoughDataSpace)
            {
                InstallationEngine.Log(LogLevel.Error, "Check required disk space failed since not enough space on data drive");

                _pathError = PathSelectionError.NotEnoughSpaceOnDataDrive;

                return false;
            }

            InstallationEngine.Log(LogLevel.Standard, "Check required disk space is OK.");
            return true;
        }


        /// <summary>
        /// Runs every check first, then records only the first failure in the order write access,
        /// local path, length, characters, root, so the message names one cause even when several
        /// apply. The return value combines all five results.
        /// </summary>
        private bool ValidatePath(string path, bool isProgramPath)
        {
            // Replaces any ValidationFailedBrush reference that SetErrorMsg set on either box
            // before the checks run.
            programPathLabelBox.SetResourceReference(BorderBrushProperty, Brushes.Transparent);
            dataPathLabelBox.SetResourceReference(BorderBrushProperty, Brushes.Transparent);

            // For the program path this is the IsLocalPath result; for the data path a ZfaConnect
            // bundle always passes.
            var isUnc = isProgramPath ? PathValidation.IsLocalPath(path) : _bundleTag == BundleTag.ZfaConnect || PathValidation.IsLocalPath(path);
            // Limit passed to PathValidation.IsPathNotTooLong for both program and data paths.
            var maxLength = 129;
            var lengthValid = PathValidation.IsPathNotTooLong(path, maxLength);
            var dirOnRoot = PathValidation.IsDirectOnRoot(path, ref _rootDriveName);
            var hasWriteAccess = PathValidation.HasWriteAccess(path);
            bool charactersValid;

            if (isProgramPath)
            {
                charactersValid = PathValidation.AreCharactersValid(path, ValidProgramPathCharacters);
                _invalidCharactersUsedInProgramPath = PathValidation.GetInvalidCharactersUsedInPath(path, ValidProgramPathCharacters);
            }
            else if (_bundleTag == BundleTag.ZfaConnect || _installationBehavior == InstallationBehavior.Upgrade &&
                (_bundleTag == BundleTag.Professional || _bundleTag == BundleTag.BestellAssistent ||
                _bundleTag == BundleTag.ProfessionalPlus || _bundleTag == BundleTag.ZfaAbsPur || _bundleTag == BundleTag.ZfaAbsPurTaxLib))
            {
                charactersValid = true;
            }
            else if (_installationBehavior == InstallationBehavior.Upgrade && _bundleTag == BundleTag.Standard)
            {
                charactersValid = PathValidation.AreCharactersValid(path, ValidDataPathCharactersOnStdUpdate);
                _invalidCharactersUsedInDataPath = PathValidation.GetInvalidCharactersUsedInPath(path, ValidDataPathCharactersOnStdUpdate);
            }
            else
            {
                charactersValid = PathValidation.AreCharactersValid(path, ValidDataPathCharacters);
                _invalidCharactersUsedInDataPath = PathValidation.GetInvalidCharactersUsedInPath(path, ValidDataPathCharacters);
            }

            if (!hasWriteAccess)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since user has no write access");
                _pathError = PathSelectionError.NoWriteAccess;
            }
            else if (!isUnc)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since it's not local");
                _pathError = PathSelectionError.NonlocalPath;
            }
            else if (!lengthValid)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since it's too long");
                _pathError = PathSelectionError.PathTooLong;
            }
            else if (!charactersValid)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since not all characters valid");
                _pathError = PathSelectionError.InvalidCharacter;
            }
            else if (dirOnRoot)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since it's on root");
                _pathError = PathSelectionError.DirectOnRoot;
            }
            else
            {
                InstallationEngine.Log(LogLevel.Standard, "LicencePathPage: Path is valid");
                // Clearing the error here lets a later disk check set its own state cleanly.
                _pathError = PathSelectionError.None;
            }

            return isUnc && lengthValid && charactersValid && hasWriteAccess && !dirOnRoot;
        }

        /// <summary>
        /// Maps the current _pathError to a localized message, filling placeholders such as
        /// $DriveName$ or the formatted required bytes from diskSpaceResult, and outlines the
        /// failing box. With no matching case, including None, the label is set to an empty string.
        /// </summary>
        private void SetErrorMsg(DiskSpaceResult diskSpaceResult)
        {
            var errorMsg = string.Empty;

            switch (_pathError)
            {
                case PathSelectionError.NoWriteAccess:
                    errorMsg = StringResource["NoWriteAccess"];
                    break;
                case PathSelectionError.NonlocalPath:
                    errorMsg = StringResource["NonlocalPath"];
                    break;
                case PathSelectionError.InvalidCharacter:
                    // The program-path list is checked first, so its characters are reported
                    // whenever it is non-empty, even if the failure came from the data path.
                    if (_invalidCharactersUsedInProgramPath?.Length > 0)
                    {
                        errorMsg = $"{StringResource["InvalidCharacterProgramPath"]} {string.Join(" ", _invalidCharactersUsedInProgramPath)}";
                    }
                    else if (_invalidCharactersUsedInDataPath?.Length > 0)
                    {
                        errorMsg = $"{StringResource["InvalidCharacterDataPath"]} {string.Join(" ", _invalidCharactersUsedInDataPath)}";
                    }
                    else
                    {
                        errorMsg = StringResource["InvalidCharacterPath"];
                    }
                    break;
                case PathSelectionError.PathTooLong:
                    errorMsg = StringResource["PathTooLong"];
                    break;
                case PathSelectionError.DirectOnRoot:
                    errorMsg = StringResource["DirectOnRoot"];
                    errorMsg = errorMsg.Replace("$DriveName$", _rootDriveName);
                    break;
                case PathSelectionError.NotEnoughSpaceOnSystemDrive:
                    errorMsg = StringResource["NotEnoughSpaceOnSystemDrive"];
                    errorMsg = errorMsg.Replace("$RequiredSpaceOnSystemDrive$",
                        HelperClass.FormatBytesValue(diskSpaceResult.RequiredSystemSpace));
                    break;
                case PathSelectionError.NotEnoughSpaceOnInstallDrive:
                    errorMsg = StringResource["NotEnoughSpaceOnInstallDrive"];
                    errorMsg = errorMsg.Replace("$RequiredSpaceOnInstallDrive$",
                        HelperClass.FormatBytesValue(diskSpaceResult.RequiredInstallSpace));
                    break;
                case PathSelectionError.NotEnoughSpaceOnDataDrive:
                    errorMsg = StringResource["NotEnoughSpaceOnDataDrive"];
                    errorMsg = errorMsg.Replace("$RequiredSpaceOnDataDrive$",
                        HelperClass.FormatBytesValue(diskSpaceResult.RequiredDataSpace));
                    break;
                case PathSelectionError.NotEnoughSpaceOnOneSelectedDrive:
                    errorMsg = StringResource["NotEnoughSpaceOnOneSelectedDrive"];
                    break;
                case PathSelectionError.FreeSpaceCouldNotBeDetermined:
                    errorMsg = StringResource["FreeSpaceCouldNotBeDetermined"];
                    errorMsg = errorMsg.Replace("$RequiredSpace$",
                        HelperClass.FormatBytesValue(diskSpaceResult.RequiredDataSpace));
                    break;
                case PathSelectionError.FreeOrRequiredSpaceCouldNotBeDetermined:
                    errorMsg = StringResource["FreeOrRequiredSpaceCouldNotBeDetermined"];
                    break;
            }
            PathValidationLabel.Content = errorMsg;

            // Only one box is outlined; the program path is preferred when both flags are set.
            if (_errorOnProgramPath)
            {
                programPathLabelBox.SetResourceReference(BorderBrushProperty, "ValidationFailedBrush");
            }
            else if (_errorOnDataPath)
            {
                dataPathLabelBox.SetResourceReference(BorderBrushProperty, "ValidationFailedBrush");
            }
        }

        /// <summary>
        /// Called when validation has failed.
        /// </summary>
        public override void OnValidationFailed()
        {
            // Shows the message SetErrorMsg prepared and blocks moving on.
            PathValidationLabel.Visibility = Visibility.Visible;
            RightButtonEnabled = false;
        }

        private void InstallPathDefaultRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            InstallationEngine.Log(LogLevel.Standard, "Default Path Radio Button checked");
            InvokeValidation();
        }

        private void InstallPathOtherRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            InstallationEngine.Log(LogLevel.Standard, "Other Path Radio Button checked");
            InvokeValidation();
        }


        /// <summary>
        /// Dispatcher.Invoke runs the delegate synchronously on the page's UI thread and directly
        /// when already on it, so the controls read by Validate are accessed from the thread that
        /// owns them.
        /// </summary>
        private void InvokeValidation()
        {
            Dispatcher.Invoke(
                delegate
                {
                    if (Validate())
                    {
                        OnValidationSuccess();
                    }
                    else
                    {
                        OnValidationFailed();
                    }
                });
        }

        /// <summary>
        /// Enables the right button only when the license is accepted but never disables it; an
        /// unmeasurable disk space result keeps the warning visible while still allowing progress.
        /// </summary>
        private void OnValidationSuccess()
        {
            if (LicenseCheckBox.IsChecked.GetValueOrDefault(false))
            {
                RightButtonEnabled = true;
            }

            if (_pathError == PathSelectionError.FreeOrRequiredSpaceCouldNotBeDetermined)
            {
                PathValidationLabel.Visibility = Visibility.Visible;
            }
            else
            {
                PathValidationLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads IsChecked instead of assuming a checked box, so it yields false if the box is
        /// unchecked. ElementAt(1) needs at least two inlines in AcceptLicense and throws
        /// otherwise; the second inline gets tab index 20 when the button is enabled and 1 when it
        /// is not.
        /// </summary>
        private void LicenseCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (Validate())
            {
                RightButtonEnabled = LicenseCheckBox.IsChecked.GetValueOrDefault(false);
                KeyboardNavigation.SetTabIndex(AcceptLicense.Inlines.ElementAt(1), RightButtonEnabled ? 20 : 1);
            }
            else
            {
                OnValidationFailed();
            }
        }

        private void SetPageName(string nameKey)
        {
            // Marshals the title change onto the UI thread through the dispatcher, looking the
            // text up by key in StringResource.
            Dispatcher.Invoke(() => { PageName.PageNameText.Text = StringResource[nameKey]; });
        }
    }
}
