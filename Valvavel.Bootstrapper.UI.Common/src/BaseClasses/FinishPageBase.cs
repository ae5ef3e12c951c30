/*
 * Declares the contract for pages that end the wizard with a result. Both constructor forms pass
 * their arguments straight to PageBase. Subclasses must show a message from a resource key, from
 * literal text, from an error code (optionally tied to the launch action), or as information.
 * ViewModel takes such a page from the main window and calls SetMessageKey before showing it.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;

namespace Valvavel.Bootstrapper.UI.Common.BaseClasses
{
    // ReSharper disable once UnusedMember.Global
    public abstract class FinishPageBase : PageBase
    {
        #region Constructor

        protected FinishPageBase(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine) : base(viewModel, installationModel, settings, stateMachine)
        {
        }

        protected FinishPageBase(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, bool doNotGetInstallationHints) : base (viewModel, installationModel, settings, stateMachine, doNotGetInstallationHints)
        {
        }
        #endregion
        #region Methods

        public abstract void SetMessageKey(string messageKey);

        public abstract void SetMessage(string message);
        public abstract void SetErrorMessage(int errorCode);
        public abstract void SetErrorMessage(int errorCode, LaunchAction action);

        public abstract void SetInformation(string message);

        #endregion
    }
}
