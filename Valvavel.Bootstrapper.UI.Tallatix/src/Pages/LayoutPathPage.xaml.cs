/*
 * Lets the user choose a folder for downloading the installation layout, checks it, and passes it
 * to the installation engine. The constructor fills in the user's downloads folder and subscribes
 * to visibility changes. Each time the page appears, and after each folder choice, Validate runs.
 * Validate calls ValidatePath for the path rules and then checks disk space. Both record the error
 * kind and its details in fields that SetErrorMsg reads to build the message, and the Download
 * button is enabled only when the result is valid. When the page hides, the engine's layout
 * directory is set to the chosen path plus a product-and-version subfolder, or cleared.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Documents;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    ///     Interaction logic for LayoutPathPage.xaml
    /// </summary>
    public partial class LayoutPathPage : PageBase
    {
        /// <summary>
        /// Error kind from the most recent path or disk-space check; SetErrorMsg chooses the
        /// message text from it.
        /// </summary>
        private PathSelectionError _pathError;
        /// <summary>
        /// True only when ValidatePath rejected the path in the last Validate run; a
        /// not-enough-space result leaves it false. It is read when the page hides.
        /// </summary>
        private bool _errorOnDownloadPath;
        /// <summary>
        /// Filled through a ref argument by IsDirectOnRoot and inserted for $DriveName$ in the
        /// DirectOnRoot message.
        /// </summary>
        private string _rootDriveName;
        /// <summary>
        /// Allowed characters handed to PathValidation, written with backslash escapes as in a
        /// regex character class.
        /// </summary>
        private const string ValidPathCharacters = @"abcdefghijklmnopqrstuvwxyz0123456789 äüö\(\)\+\.\-_\\:ß";
        /// <summary>
        /// Offending characters from the last check, joined with spaces after the InvalidCharacter
        /// message.
        /// </summary>
        private string[] _invalidCharactersUsedInPath;
        private readonly InstallationEngine _installationEngine;
        /// <summary>
        /// Byte count from the last disk-space check, formatted into the $RequiredSpace$
        /// placeholder.
        /// </summary>
        private Int64 _requiredSize;

        public LayoutPathPage(ViewModel viewModel, InstallationModel installationModel, Settings settings, 
            StateMachine stateMachine) :
            base(viewModel, installationModel, settings, stateMachine)
        {
            // Must run first, because the lines below use named XAML controls such as
            // downloadPathLabel and FooterControl.
            InitializeComponent();
            _installationEngine = installationModel.InstallationEngine;

            // Bind event to get notified of visibility changed.
            IsVisibleChanged += LayoutPathIsVisibleChanged;
            
            //Set drive selection
            downloadPathLabel.Text = GetDefaultDownloadPath();

            // The text block returned by ReplaceHyperlinks replaces the footer's hints block,
            // built from the "InstallationsHinweise" resource.
            FooterControl.InstallationHints.InstallationHintsTextBlock =
                 HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock,
                     StringResource["InstallationsHinweise"], Settings, StringResource,
                     HelperClass.HyperlinkRequestNavigate, 20);

            // Only the first inline loses its text decorations; later inlines keep theirs.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
            
            SetPageName("LayoutHeader");
        }

        /// <summary>
        ///     Initializes the UserControl. Does Binding and Databinding.
        /// </summary>
        public override void Initialize()
        {
            // Without a state machine, no footer buttons are configured at all.
            if (StateMachine != null)
            {
                // Left Button.
                if (this.StateMachine.HasPreviousPage(this))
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

                // Right Button.
                RightButtonVisible = Visibility.Visible;
                // Download starts disabled; Validate enables it once the path and space checks
                // pass.
                RightButtonEnabled = false;
                RightButtonText = StringResource["Download"];
                RightButtonCommand = ViewModel.DownloadCommand;
            }
        }

        /// <summary>
        ///     In this method, the current UserControl has to decide whether it has to be shown or not.
        /// </summary>
        /// <returns>Show or not show decision.</returns>
        public override bool HasToBeShown(Settings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // The page takes part in the flow only when a layout installation was requested.
            return settings.StartLayoutInstallation;
        }

        /// <summary>
        ///     Method to update action-specific text displayed by the UserControl.
        /// </summary>
        /// <param name="action">Action to process.</param>
        public override void SetActionSpecificText(LaunchAction action)
        {
            
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update synchronously on the UI thread, so the headline can be
        /// set from any thread.
        /// </summary>
        private void SetPageName(string nameKey)
        {
            //set dynamic headline depending on which mode we are
            Dispatcher.Invoke((Action)(() => {
                PageName.PageNameText.Text = StringResource[nameKey];
            }));
        }


        /// <summary>
        /// Validates when the page becomes visible.
        /// When the page gets hidden, the layout directory of the installation engine is set from the selected path,
        /// or cleared if the selected path is invalid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayoutPathIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //Screen gets visible
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                // recheck disk space
                InvokeValidation();
                // Returning here keeps the layout directory untouched while the page is visible.
                return;
            }

            // Uses the flag from the last Validate run. A failed disk-space check does not set it,
            // so the directory is still assigned in that case.
            if (!_errorOnDownloadPath)
            {
                //here set layoutDirectory so no error on writeAccessValidation accurs
                _installationEngine.LayoutDirectory = AddProductAndVersionToPath(downloadPathLabel.Text);
            }
            else
            {
                //no set path so => error on writeAccessValidation
                _installationEngine.LayoutDirectory = string.Empty;
            }
        }

        private static string GetDefaultDownloadPath()
        {
            return NativeMethods.GetDownloadsFolderPath(); //C:/Users/Username/Downloads
        }

        private void DownloadPathButtonClick(object sender, RoutedEventArgs e)
        {
            // The path returned by PathSelection for the current text replaces the label.
            // Validating again keeps the message and the Download button in step with the new
            // choice.
            downloadPathLabel.Text = PathSelection(downloadPathLabel.Text);
            Validate();
        }


        /// <summary>
        /// Adds the product and version to the selected download path
        /// The directory gets recursively created while downloading, so it is no problem to add this here to the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string AddProductAndVersionToPath(string path)
        {
            // Any failure in reading or parsing the bundle variables falls back to the plain path
            // instead of throwing.
            try
            {
                var productName = InstallationEngine.GetVariable("WixBundleName").ToString();
                // Version.Parse throws on text that is not a version; the catch below handles
                // that.
                var productVersion = Version.Parse((InstallationEngine.GetVariable("WixBundleVersion")).ToString());

                // The minor number is padded to two digits, and build and revision are dropped:
                // bundle name "Product" with version 5.3.1 gives "Product 5.03". For "D:\Layouts"
                // the result is "D:\Layouts\Product 5.03".
                var productInfoName = string.Format(CultureInfo.InvariantCulture, "{0} {1}.{2:D2}",
                    productName, productVersion.Major, productVersion.Minor);

                return Path.Combine(path, productInfoName);
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: adding product and version failed. Exc: " + ex);

                return path;
            }
        }
        
        /// <summary>
        ///     Validates user inputs.
        /// </summary>
        /// <returns>Indicates validity of user inputs.</returns>
        public override bool Validate()
        {
            InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Entering the validate method");

            bool valid = true;
            // Reset on every run, so only the current path decides the flag read on hide.
            _errorOnDownloadPath = false;

            //check path
            string downloadPath = downloadPathLabel.Text;
            // ValidatePath also sets _pathError and the detail fields that SetErrorMsg uses.
            if (!ValidatePath(downloadPath))
            {
                valid = false;
                _errorOnDownloadPath = true;
            }

            //check diskspace for downloadpath
            if (valid)
            {
                // The space check runs only for a path that passed the rule checks.
                var result = base.InstallationModel.InstallationEngine.Disk.IsEnoughSpaceForDownload(downloadPath);
                // Invalid with a real requirement (not -1) means free space could not be read.
                // This is only a warning: valid stays true. An invalid result with -1 falls
                // through to the final else.
                if (!result.IsValid && result.RequiredDownloadSpace != -1)
                {
                    InstallationEngine.Log(LogLevel.Verbose, "Can't tell if enough space for download. Selected path '" + downloadPath 
                        + ",' required space '" + HelperClass.FormatBytesValue(result.RequiredDownloadSpace) + "'");

                    _pathError = PathSelectionError.FreeSpaceCouldNotBeDetermined;
                    _requiredSize = result.RequiredDownloadSpace;

                    //get string for 'can't tell if enough space' 
                    string msg = StringResource["FreeSpaceCouldNotBeDetermined"];
                    //replace $RequiredSpace$ with formatted string from result
                    msg = msg.Replace("$RequiredSpace$", HelperClass.FormatBytesValue(_requiredSize));

                    //set label
                    PathValidationLabel.Content = msg;
                    PathValidationLabel.Visibility = Visibility.Visible; //show message
                }
                else if (result.IsValid && !result.EnoughDownloadSpace)
                {
                    InstallationEngine.Log(LogLevel.Verbose, "Not enough space for download. Selected path '" + downloadPath 
                        + ",' required space '" + HelperClass.FormatBytesValue(result.RequiredDownloadSpace) + "'");

                    // Only a definite shortage blocks the download; the required size is kept for
                    // the message.
                    valid = false;
                    _pathError = PathSelectionError.NotEnoughSpaceOnDownloadDrive;
                    _requiredSize = result.RequiredDownloadSpace;
                }
                else
                {
                    InstallationEngine.Log(LogLevel.Verbose, "Check required disk space is OK.");
                }
            }

            if (!valid)
            {
                // Builds the message from _pathError before the label is shown.
                SetErrorMsg();
                PathValidationLabel.Visibility = Visibility.Visible;

                //disable right button
                RightButtonEnabled = false;
            }
            else
            {
                RightButtonEnabled = true;
                PathValidationLabel.Visibility = Visibility.Hidden;
            }

            // Before the page is loaded this reports success, although the button and label have
            // already been updated above.
            if(!IsLoaded)
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Is not loaded, no need to validate");
                return true;
            }

            InstallationEngine.Log(LogLevel.Verbose, string.Format("LayoutPathPage Validate: {0}", valid));
            return valid;
        }

        private void SetErrorMsg()
        {
            string msg = string.Empty;

            // Each case reads the detail field stored by the check that set _pathError. None and
            // NonlocalPath leave the message empty.
            switch (_pathError)
            {
                case PathSelectionError.NoWriteAccess:
                    msg = StringResource["NoWriteAccess"];
                    break;
                case PathSelectionError.InvalidCharacter:
                    // For example, offending characters "&" and "#" would be appended as "& #".
                    msg = StringResource["InvalidCharacterPath"] + " " + string.Join(" ", _invalidCharactersUsedInPath);
                    break;
                case PathSelectionError.PathTooLong:
                    msg = StringResource["PathTooLong"];
                    break;
                case PathSelectionError.DirectOnRoot:
                    msg = StringResource["DirectOnRoot"];
                    msg = msg.Replace("$DriveName$", _rootDriveName);
                    break;
                case PathSelectionError.NotEnoughSpaceOnDownloadDrive:
                    msg = StringResource["NotEnoughSpaceOnDownloadDrive"];
                    msg = msg.Replace("$RequiredSpace$", HelperClass.FormatBytesValue(_requiredSize));
                    break;
                case PathSelectionError.FreeSpaceCouldNotBeDetermined:
                    msg = StringResource["FreeSpaceCouldNotBeDetermined"];
                    msg = msg.Replace("$RequiredSpace$", HelperClass.FormatBytesValue(_requiredSize));
                    break;
                case PathSelectionError.None:
                case PathSelectionError.NonlocalPath:
                    //should not happen
                    break;
            }

            PathValidationLabel.Content = msg;
        }

        private bool ValidatePath(string path)
        {
            // Returns before _pathError is assigned, so the error kind from the previous run stays
            // in place.
            if (string.IsNullOrEmpty(path))
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Path is emty");
                return false;
            }

            // Write access is tested on the chosen folder itself, before the product subfolder is
            // appended; per the method's own notes, that subfolder is created while downloading.
            bool hasWriteAccess = PathValidation.HasWriteAccess(path);

            // Every check below applies to the full path, including the product-and-version
            // subfolder.
            path = AddProductAndVersionToPath(path);

            downloadPathLabelBox.SetResourceReference(Control.BorderBrushProperty, Brushes.Transparent);
            
            bool checkInvalidChars = PathValidation.AreCharactersValid(path, ValidPathCharacters);
            _invalidCharactersUsedInPath = PathValidation.GetInvalidCharactersUsedInPath(path, ValidPathCharacters);

            // The 159-character limit counts the appended subfolder, so a long bundle name
            // shortens the room left for the chosen folder.
            bool checkPathTooLong = PathValidation.IsPathNotTooLong(path, 159);

            //only check the rootdir, if there are not other invalid chars found, because when the regex, which is 
            //used yould be have modified this wouldn't work, for example when a 'ß' added to regex
            bool checkRootDir = false;
            // The root check runs only when every character is allowed; otherwise checkRootDir
            // stays false.
            if (checkInvalidChars)
            {
                checkRootDir = PathValidation.IsDirectOnRoot(path, ref _rootDriveName);
            }
            
            // Failures are ranked: write access, then length, then characters, then root. Only the
            // first failing check sets _pathError.
            if (!hasWriteAccess)
            {
                InstallationEngine.Log(LogLevel.Error, "LicencePathPage: Path invalid since user has no write access");
                _pathError = PathSelectionError.NoWriteAccess;
            }
            else if (!checkPathTooLong)
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Path is too long ");
                _pathError = PathSelectionError.PathTooLong;
            }
            else if (!checkInvalidChars)
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Path contains invalid characters");
                _pathError = PathSelectionError.InvalidCharacter;
            }
            else if (checkRootDir)
            {
                InstallationEngine.Log(LogLevel.Verbose, "LayoutPathPage: Path is direct on root");
                _pathError = PathSelectionError.DirectOnRoot;
            }
            else
            {
                _pathError = PathSelectionError.None;
            }

            // True only when all four conditions hold, which matches the None branch above.
            return checkPathTooLong && checkInvalidChars && hasWriteAccess && !checkRootDir;
        }

        public override void OnValidationFailed()
        {
        }

        private void InvokeValidation()
        {
            // The result is discarded; only the side effects on the label and the button matter
            // here.
            Validate();
        }

        private void RestyleHyperlink(TextBlock textBlock)
        {
            // Only the top-level inlines are visited. Hyperlinks get the brush from the
            // "HyperlinkForegroundBrush" resource and lose their underline. FindResource throws if
            // that key cannot be found.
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
    }
}
