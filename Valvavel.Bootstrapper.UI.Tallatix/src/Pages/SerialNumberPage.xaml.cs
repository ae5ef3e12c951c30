/*
 * Drives a WPF installer page where the user enters a license serial, either in the default
 * install flow or in a maintenance flow that extends an update guarantee. Initialize first decides
 * from configuration, settings and the license file whether the page is needed and whether it may
 * be left empty, then sets the navigation buttons for the chosen mode. As the user types, the text
 * is normalized into dash-separated groups of four, and a complete 29-character serial is
 * validated, checked for prior use and stored in the settings. The state machine consults
 * HasToBeShown and Validate, and the visibility handler copies the serial between the text box and
 * the settings each time the page appears or disappears.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;
using Valvavel.Bootstrapper.UI.Common.ConfigurationManager;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    public partial class SerialNumberPage
    {
        #region private members

        private readonly InstallationMode? _installationMode;
        /// <summary>
        /// Stays null until CheckIfPageHasToBeShown runs; HasToBeShown and Validate treat null the
        /// same as false.
        /// </summary>
        private bool? _hasToBeShown = null;
        /// <summary>
        /// When true, an empty text box still lets the right button proceed, and Validate accepts
        /// an empty serial.
        /// </summary>
        private bool _canSkip;
        /// <summary>
        /// Set only by CheckIfMaintenanceOptionHasToBeShown; in maintenance mode the page is shown
        /// and validated only while this is true.
        /// </summary>
        private bool _showMaintenance;
        /// <summary>
        /// Set by Link_OnClick so Validate passes without checking a serial, and cleared again on
        /// every HasToBeShown call.
        /// </summary>
        private bool _linkClicked;
        private readonly Version _bundleVersion; 
        private readonly string _licensePath;
        private readonly string _productId;

        #endregion

        #region public members

        public ICommand LinkCommand { get; set; }
        public bool IsFirstPage { get; set; }
        /// <summary>
        /// Hides the base member and is true only when the page runs in maintenance mode and the
        /// maintenance check found an expiring guarantee.
        /// </summary>
        public new bool IsMaintenance => _installationMode == InstallationMode.Maintenance && _showMaintenance;

        public override void OnValidationFailed()
        {
        }

        public override void SetActionSpecificText(LaunchAction action)
        {
        }

        #endregion

        #region constructor

        public SerialNumberPage(ViewModel viewModel, InstallationModel installationModel, Engine.Settings settings, StateMachine stateMachine, InstallationMode installationMode)
            : base(viewModel, installationModel, settings, stateMachine)
        {
            // Stored before InitializeComponent so that every later call can branch on the mode.
            _installationMode = installationMode;

            InitializeComponent();

            // The handler prefills the serial on show and writes it back to the settings on hide.
            IsVisibleChanged += SerialNumberPageIsVisibleChanged;

            MaintenanceMessage = HelperClass.GetTextBlockWithBoldElement(StringResource["MaintenanceMessage"], MaintenanceMessage);
            // Version.Parse throws if the bundle variable is not a valid version string, so
            // construction fails in that case.
            _bundleVersion = Version.Parse(InstallationEngine.GetVariable("WixBundleVersion").ToString()); 
            _licensePath = BootstrapperConfiguration.Instance.FairusePath;
            // Variables in the configured path are expanded and any quotes removed, so the path
            // can be passed on as a plain file path.
            _licensePath = Settings.ReplaceVariables(_licensePath).Replace("\"", "");
            InstallationEngine.Log(LogLevel.Standard, "Fairuse path: " + _licensePath);
            _productId = HelperClass.GetTallatixProductId();

            FooterControl.InstallationHints.InstallationHintsTextBlock = HelperClass.ReplaceHyperlinks(FooterControl.InstallationHints.InstallationHintsTextBlock, StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, 20);
            // Clears the text decoration of the first inline of the hints text block produced by
            // ReplaceHyperlinks.
            FooterControl.InstallationHints.InstallationHintsTextBlock.Inlines.FirstInline.TextDecorations = null;
        }

        #endregion constructor

        #region Page Logic

        public override void Initialize()
        {
            // Must run before either branch: both read _hasToBeShown and _canSkip, and the
            // maintenance check returns early when the page is already known to be hidden.
            CheckIfPageHasToBeShown();

            if (_installationMode == InstallationMode.Maintenance)
            {
                InitializeExtendUpdateGuaranteeBehavior();
            }
            else
            {
                InitializeDefaultBehavior();
            }
        }

        private void InitializeDefaultBehavior()
        {
            InstallationEngine.Log(LogLevel.Standard, "Initializing default behavior of serial number page");
            // With a previous page the left button goes back; without one the page acts as the
            // first page and gets the welcome title.
            if (StateMachine.HasPreviousPage(this))
            {
                LeftButtonVisible = Visibility.Visible;
                LeftButtonEnabled = true;
                LeftButtonText = StringResource["Back"];
                LeftButtonCommand = ViewModel.PreviousCommand;
                IsFirstPage = false;
                SetPageName("SerialHeader");
            }
            else
            {
                LeftButtonVisible = Visibility.Hidden;
                LeftButtonEnabled = false;
                IsFirstPage = true;
                SetPageName("WelcomePageName");
            }

            RightButtonVisible = Visibility.Visible;
            // Starts enabled only when skipping is allowed; the text-changed handler and the Show
            // methods update it afterwards.
            RightButtonEnabled = _canSkip;
            // On the last page the right button starts the installation instead of moving on.
            if (StateMachine.HasNextPage(this))
            {
                InstallationEngine.Log(LogLevel.Standard, "Next page found - right button option is continue");
                RightButtonText = StringResource["Continue"];
                RightButtonCommand = ViewModel.NextCommand;
            }
            else
            {
                InstallationEngine.Log(LogLevel.Standard, "Last page - right button option is install");
                RightButtonText = StringResource["Install"];
                RightButtonCommand = ViewModel.InstallCommand;
            }
        }

        public void InitializeExtendUpdateGuaranteeBehavior()
        {
            InstallationEngine.Log(LogLevel.Standard, "Initializing maintenance behavior of serial number page");
            CheckIfMaintenanceOptionHasToBeShown();

            LeftButtonVisible = Visibility.Hidden;
            LeftButtonEnabled = false;
            LeftButtonText = StringResource["Back"];

            RightButtonVisible = Visibility.Visible;
            // Save stays disabled until a complete serial passes validation in
            // SerialCompleteEntered.
            RightButtonEnabled = false;
            RightButtonText = StringResource["Save"];
            RightButtonCommand = ViewModel.SaveLicenseCommand;

            // The link only gets a command when there is a page to move on to; Link_OnClick also
            // executes NextCommand directly.
            if (StateMachine.HasNextPage(this))
            {
                LinkCommand = ViewModel.NextCommand;
            }
            SetPageName("SerialHeader");
            IsFirstPage = false;
        }

        private void CheckIfPageHasToBeShown()
        {
            // Defaults to hidden; only the license branches below can switch it on.
            _hasToBeShown = false;
            if (BootstrapperConfiguration.Instance.NeedsLicense)
            {
                try
                {
                    InstallationEngine.Log(LogLevel.Standard, "license is needed");
                    // A valid serial already in the settings hides the page and marks it
                    // skippable, so nothing else is checked.
                    if (SerialNumberPageBL.IsValidSerialInSettings(Settings))
                    {
                        _hasToBeShown = false;
                        _canSkip = true;
                        return;
                    }

                    // When the same major product is already installed, the update guarantee of
                    // the existing license decides visibility instead.
                    if (SystemCheck.IsSameProductMajorInstalled)
                    {
                        SameProductMajorInstalled();
                    }
                    else
                    {
                        _hasToBeShown = true;

                        if (Settings.IsSkipAutoSerial())
                        {
                            InstallationEngine.Log(LogLevel.Standard, "SkipAutoSerial detected. Continue ...");
                        }
                        else
                        {
                            // Runs only when the settings do not request skipping of the automatic
                            // serial; the page is shown either way.
                            SerialNumberPageBL.ExecuteUpdate20(_licensePath, Settings);
                        }
                    }
                }
                catch (ArgumentException ex)
                {
                    // Any failure while checking falls back to showing the page so a serial can
                    // still be entered.
                    InstallationEngine.Log(LogLevel.Standard, "ArgumentException in SerialNumberPage: " + ex);
                    _hasToBeShown = true;
                }
                catch (Exception ex)
                {
                    InstallationEngine.Log(LogLevel.Error, "Exception in SerialNumberPage: " + ex);
                    _hasToBeShown = true;
                }
            }
            else
            {
                _hasToBeShown = false;
            }
        }

        internal void SameProductMajorInstalled()
        {
            // The return value of this call is not used here.
            Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.GetInstalledVersionLicenseBits(_licensePath, _productId);
            var isSaPlus = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.IsSerialNumberInUpdateGuaranteeModel(_licensePath, _productId);
            var updateGuaranteeEnddate = SerialNumberPageBL.GetUpdateGuaranteeEnddate(_licensePath);

            // Hides the page when the installed serial is not in the update-guarantee model, or
            // when its end date is known and lies more than 30 days ahead; for example, an end
            // date 60 days away hides the page and also turns off NeedsLicense for the rest of the
            // setup.
            if (!isSaPlus || updateGuaranteeEnddate != DateTime.MinValue && updateGuaranteeEnddate > DateTime.Now + TimeSpan.FromDays(30))
            {
                _hasToBeShown = false;
                BootstrapperConfiguration.Instance.NeedsLicense = false;
                InstallationEngine.Log(LogLevel.Standard, "Hide SerialNumber input page and will not save serial after installation");
                return;
            }

            // With a known end date the user may skip; an end date equal to DateTime.MinValue
            // leaves _canSkip unchanged and keeps the default texts.
            if (updateGuaranteeEnddate != DateTime.MinValue)
            {
                _canSkip = true;
                // An end date 10 days ahead takes the nearly-exceeded texts; one 5 days in the
                // past falls to the exceeded branch.
                if (updateGuaranteeEnddate > DateTime.Now && updateGuaranteeEnddate < DateTime.Now + TimeSpan.FromDays(30))
                {
                    InstallationEngine.Log(LogLevel.Standard, "Less than 30 days UPG left");
                    SerialHeader.Text = StringResource["SerialHeaderUPGNearlyExceeded"];
                    SerialMessageText.Text = StringResource["SerialMessageUPGNearlyExceeded"];
                }
                else
                {
                    InstallationEngine.Log(LogLevel.Standard, "UPG is exceeded");
                    SerialHeader.Text = StringResource["SerialHeaderUPGExceeded"];
                    SerialMessageText.Text = string.Empty;
                    // The exceeded message is built through ReplaceHyperlinks so it can hold
                    // links, which is why the text is cleared first.
                    SerialMessageText = HelperClass.ReplaceHyperlinks(SerialMessageText, StringResource["SerialMessageUPGExceeded"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, -1);
                }
            }
            _hasToBeShown = true;
        }

        private void CheckIfMaintenanceOptionHasToBeShown()
        {
            // When the page is known to be hidden, _showMaintenance keeps its current value, which
            // is false unless set earlier.
            if (_hasToBeShown.HasValue && _hasToBeShown == false)
            {
                return;
            }
            _showMaintenance = false;

            try
            {
                // Clients never get the maintenance option; otherwise it is offered only when the
                // guarantee is due to expire.
                if (Settings.IsClient())
                {
                    _showMaintenance = false;
                }
                else
                {
                    InstallationEngine.Log(LogLevel.Standard, "fairuse path: " + _licensePath);
                    InstallationEngine.Log(LogLevel.Standard, "product Id: " + _productId);
                    var updateGuaranteeDueToExpire = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.IsUpdateGuaranteeDueToExpire(_licensePath, _productId);
                    Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.GetInstalledVersionLicenseBits(_licensePath, _productId);

                    if (updateGuaranteeDueToExpire)
                    {
                        _showMaintenance = true;
                    }
                    else
                    {
                        _showMaintenance = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure _showMaintenance stays false, so the page is hidden in maintenance
                // mode.
                InstallationEngine.Log(LogLevel.Error, "Exception in CheckIfMaintenanceOptionHasToBeShown: " + ex);
            }
        }

        #endregion

        #region methods

        private void SerialNumberPageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!string.Equals(e.Property.Name, "IsVisible"))
            {
                return;
            }

            // On show the text box gets focus and is prefilled from the settings unless the stored
            // serial is empty or "0"; the caret is put at the end.
            if ((bool) e.NewValue)
            {
                SerialTextBox.Focus();

                var serialFromSettings = Settings.GetSerial();
                if (!string.IsNullOrEmpty(serialFromSettings) && string.Compare(serialFromSettings, @"0", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    InstallationEngine.Log(LogLevel.Standard, "Serial found in settings");
                    SerialTextBox.Text = serialFromSettings;
                    SerialTextBox.CaretIndex = SerialTextBox.Text.Length;
                }
            }
            else
            {
                // On hide the current text, even an empty one, is written back so the serial
                // survives navigation.
                Settings.SetSerial(SerialTextBox.Text);
            }

            if ((bool) e.NewValue)
            {
                // Deferred to ContextIdle so the focus move runs after the page has finished
                // layout and rendering.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new  Action(() =>
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.First);     
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(tRequest);    // ugly solution
                }));
            }
        }

        public override bool HasToBeShown(Engine.Settings settings)
        {
            // Called by the state machine on every navigation, so a previous link click never
            // carries over to the next visit.
            _linkClicked = false;
            // In maintenance mode the page appears only if the guarantee check enabled the
            // maintenance option.
            if (_installationMode == InstallationMode.Maintenance && !_showMaintenance)
            {
                return false;
            }
            return _hasToBeShown.HasValue && _hasToBeShown.Value;
        }

        public override bool Validate()
        {
            var serial = SerialTextBox.Text;
            var hasToBeShown = _hasToBeShown.HasValue && _hasToBeShown.Value;
            // Validation passes without a license check when the box is empty and skipping is
            // allowed, when the link was clicked, or when the page is hidden in its current mode.
            if (!string.IsNullOrEmpty(serial) || !_canSkip)
            {
                if (!_linkClicked)
                {
                    if (hasToBeShown && (_installationMode != InstallationMode.Maintenance || _showMaintenance))
                    {
                        var isLicenseValid = Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.IsLicenseValid(serial);
                        InstallationEngine.Log(LogLevel.Standard, "SerialNumberPage: license is valid");
                        return isLicenseValid;
                    }
                }
            }

            InstallationEngine.Log(LogLevel.Standard, "SerialNumberPage validation state: true");
            return true;
        }

        /// <summary>
        /// Holds the last normalized serial without separators; the text-changed handler compares
        /// its length before and after formatting to tell whether characters were added.
        /// </summary>
        private string _cleanSerial = String.Empty;

        private void SerialTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Unsubscribes first because setting SerialTextBox.Text below would raise this
                // handler again; the finally block always resubscribes.
                SerialTextBox.TextChanged -= new TextChangedEventHandler(SerialTextBoxTextChanged);
                var currentSRPos = SerialTextBox.CaretIndex;
                var selectionStart = currentSRPos;
                var cleanSerialLengthBeforeFormat = _cleanSerial.Length;

                // format serial
                var serial = FormatSerial(SerialTextBox.Text);
                SerialTextBox.Text = serial;

                // reset caret position
                if (currentSRPos > SerialTextBox.Text.Length)
                {
                    selectionStart = SerialTextBox.Text.Length;
                 }
                else if (cleanSerialLengthBeforeFormat < _cleanSerial.Length && currentSRPos > 0
                         && SerialTextBox.Text.Substring(currentSRPos - 1, 1) == "-")
                {
                    selectionStart++;
                }
                SerialTextBox.CaretIndex = selectionStart;
                // 29 characters means six groups of four plus five dashes, the only length that
                // triggers full validation.
                if (SerialTextBox.Text.Length != 29)
                {
                    // An emptied box re-enables the right button only when skipping is allowed;
                    // any partial serial disables it and clears old notices.
                    if (SerialTextBox.Text.Length == 0 && _canSkip)
                    {
                        RightButtonEnabled = true;
                    }
                    else
                    {
                        RightButtonEnabled = false;
                    }
                    HideAllSerialValidationNotices();
                }
                else
                {
                    SerialCompleteEntered();
                }
            }
            catch (Exception ex)
            {
                InstallationEngine.Log(LogLevel.Error, "Error in SerialTextBoxChanged: " + ex);
            }
            finally
            {
                SerialTextBox.TextChanged += SerialTextBoxTextChanged;
                e.Handled = true;
            }
        }

        internal void SerialCompleteEntered()
        { 
            // A valid serial is still rejected when it is already in use for this product and
            // license path; only an unused valid serial is shown as valid and stored.
            if (Validate())
            {
                if (!Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.IsLicenseAlreadyInUse(SerialTextBox.Text, _licensePath, _productId))
                {
                    ShowLicenseIsValid();
                    AddSerialToSettings();
                }
                else
                {
                    ShowSerialAlreadyUsedError();
                }
            }
            else
            {
                // An invalid serial gets a separate message when it was valid at the end of the
                // year, otherwise the generic error.
                if (Valvavel.Bootstrapper.UI.Common.ConfigurationManager.LicenseHandler.WasLicenseValidAtEndOfYear(SerialTextBox.Text))
                {
                    ShowLicenseFromPreviousVersionError();
                }
                else
                {
                    ShowGenericLicenseError();
                }
            }
        }

        private string FormatSerial(string serial)
        {
            // Removes dashes and spaces, replaces "0" with "o" and uppercases with the invariant
            // culture.
            _cleanSerial = serial.Replace("-", String.Empty).Replace(" ", String.Empty).Replace("0", "o").ToUpper(CultureInfo.InvariantCulture);
            var cleanSerialLength = _cleanSerial.Length;
            var formattedSerial = string.Empty;
            // Each step of four adds a dash only when more characters follow; "abcd-efgh ijk"
            // becomes "ABCDEFGHIJK", then "ABCD-", "EFGH-", "IJK", giving "ABCD-EFGH-IJK". Exactly
            // eight characters give "ABCD-EFGH" with no trailing dash, since the last pass appends
            // an empty remainder.
            for (var i = 0; i <= cleanSerialLength; i = i + 4)
            {
                if (cleanSerialLength > i + 4)
                {
                    formattedSerial = formattedSerial + _cleanSerial.Substring(i, 4) + "-";
                }
                else
                {
                    formattedSerial += _cleanSerial.Substring(i);
                }
            }

            return formattedSerial;
        }

        private void ShowGenericLicenseError()
        {
            InstallationEngine.Log(LogLevel.Standard, "Showing to user generic message that license is NOT valid.");
            // Each Show method makes one notice visible and collapses the others, so at most one
            // message is displayed at a time; all error variants disable the right button.
            errorImage.Visibility = Visibility.Visible;
            errorText.Visibility = Visibility.Visible;
            successImage.Visibility = Visibility.Collapsed;
            errorTextSerialAlreadyUsed.Visibility = Visibility.Collapsed;
            errorTextSerialFromPreviousVersion.Visibility = Visibility.Collapsed;
            RightButtonEnabled = false;
        }

        private void ShowLicenseFromPreviousVersionError()
        {
            InstallationEngine.Log(LogLevel.Standard, "Showing tu user that license is from previous version and is NOT valid.");
            errorImage.Visibility = Visibility.Visible;
            errorTextSerialFromPreviousVersion.Visibility = Visibility.Visible;
            successImage.Visibility = Visibility.Collapsed;
            errorText.Visibility = Visibility.Collapsed;
            errorTextSerialAlreadyUsed.Visibility = Visibility.Collapsed;
            RightButtonEnabled = false;
        }

        private void ShowSerialAlreadyUsedError()
        {
            InstallationEngine.Log(LogLevel.Standard, "Showing to user that license is already in use and is NOT valid.");
            errorImage.Visibility = Visibility.Visible;
            errorTextSerialAlreadyUsed.Visibility = Visibility.Visible;
            successImage.Visibility = Visibility.Collapsed;
            errorText.Visibility = Visibility.Collapsed;
            errorTextSerialFromPreviousVersion.Visibility = Visibility.Collapsed;
            RightButtonEnabled = false;
        }

        private void ShowLicenseIsValid()
        {
            InstallationEngine.Log(LogLevel.Standard, "Showing to user that license is valid.");
            successImage.Visibility = Visibility.Visible;
            errorImage.Visibility = Visibility.Collapsed;
            errorText.Visibility = Visibility.Collapsed;
            errorTextSerialFromPreviousVersion.Visibility = Visibility.Collapsed;
            errorTextSerialAlreadyUsed.Visibility = Visibility.Collapsed;
            // The only notice that enables the right button, letting the user continue or save.
            RightButtonEnabled = true;
        }

        private void AddSerialToSettings()
        {
            // The serial goes both to the general serial setting and to NewFairuseSerialNumber.
            Settings.SetSerial(SerialTextBox.Text);
            Settings.NewFairuseSerialNumber = SerialTextBox.Text;
        }

        private void HideAllSerialValidationNotices()
        {
            successImage.Visibility = Visibility.Collapsed;
            errorImage.Visibility = Visibility.Collapsed;
            errorText.Visibility = Visibility.Collapsed;
            errorTextSerialAlreadyUsed.Visibility = Visibility.Collapsed;
            errorTextSerialFromPreviousVersion.Visibility = Visibility.Collapsed;
        }

        private void SetPageName(string nameKey)
        {
            // Dispatcher.Invoke sets the title on the UI thread, so this may be called from any
            // thread.
            Dispatcher.Invoke(new Action(() => { PageName.PageNameText.Text = StringResource[nameKey]; }));
        }

        private void Link_OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Must be set before executing NextCommand so that Validate, run during navigation,
            // lets the page pass without a serial.
            _linkClicked = true;
            ViewModel.NextCommand.Execute(sender);
        }

        #endregion methods

    }
}
