using System;

namespace Valvavel.InstallationService.Common.BundleInstaller
{
    /// <summary>
    /// Handlers answer an error by setting Result; leaving it at Ok keeps the default behaviour.
    /// UIHint is a bit set and should be tested by mask.
    /// </summary>
    [Serializable]
    public class BundleErrorEventArgs : EventArgs
    {
        ///
        /// The error code of the error
        ///
        public int Code { get; set; }

        ///
        /// As defined in WiX: "Error message that describes the error"
        ///
        public string Message { get; set; }

        ///
        /// A set of bits from INSTALLLOGMODE that hint which UI snazziness is available for this error.
        ///
        public int UIHint { get; set; }

        ///
        /// By default, the value is BundleResult.Ok (equals to IDOK), which means the default behavior of the error should happen.
        ///
        ///
        /// * IDABORT - Returning Abort causes the action to abort.
        /// * IDRETRY - Returning Retry causes the action to retry.
        /// * IDIGNORE - Returning Ignore causes the action to continue as if the error did not occur.
        /// * IDYES - Returning Yes causes the action to continue as if the error did not occur.
        /// * IDNO - Returning No causes the error to behave as if the error condition were not met.
        ///
        public BundleResult Result { get; set; }
    }
}
