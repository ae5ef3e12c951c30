namespace Valvavel.InstallationService.Common.BundleInstaller
{
    /// <summary>
    /// Values 1 to 11 equal the Win32 dialog result IDs (IDOK = 1 up to IDCONTINUE = 11), which the
    /// event args comments rely on; Error and None lie outside that range.
    /// </summary>
    public enum BundleResult
    {
        /// <summary>
        /// An error occurred
        /// </summary>
        Error = -1,
        /// <summary>
        /// No result computed
        /// </summary>
        None = 0,
        /// <summary>
        /// The OK button was pressed
        /// </summary>
        Ok = 1,
        /// <summary>
        /// The CANCEL button was pressed
        /// </summary>
        Cancel = 2,
        /// <summary>
        /// The ABORT button was pressed
        /// </summary>
        Abort = 3,
        /// <summary>
        /// The RETRY button was pressed.
        /// </summary>
        Retry = 4,
        /// <summary>
        /// The IGNORE button was pressed
        /// </summary>
        Ignore = 5,
        /// <summary>
        /// The YES button was pressed
        /// </summary>
        Yes = 6,
        /// <summary>
        /// The NO button was pressed
        /// </summary>
        No = 7,
        /// <summary>
        /// The CLOSE button was pressed
        /// </summary>
        Close = 8,
        /// <summary>
        /// The HELP button was pressed
        /// </summary>
        Help = 9,
        /// <summary>
        /// The TRYAGAIN button was pressed
        /// </summary>
        TryAgain = 10,
        /// <summary>
        /// The CONTINUE button was pressed
        /// </summary>
        Continue = 11,
    }
}
