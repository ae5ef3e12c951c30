using System;

namespace Valvavel.InstallationService.Common.BundleInstaller
{
    /// <summary>
    /// A handler may set Result to Cancel to stop the action; Progress is a percentage.
    /// </summary>
    [Serializable]
    public class BundleProgressEventArgs : EventArgs
    {
        ///
        /// The percentage finished of the action
        ///
        public int Progress
        {
            get;
            set;
        }

        ///
        /// By default, the value is BundleResult.Ok (equals to IDOK), which means the default behavior of the error should happen.
        ///
        ///
        /// * IDCANCEL = Returning Cancel causes the action to cancel
        ///
        public BundleResult Result
        {
            get;set;
        }
    }
}
