using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;

namespace Valvavel.Bootstrapper.UI.Common.BaseClasses
{
    /// <summary>
    /// Base of every wizard page. The page sets the state of the left, right and options buttons,
    /// which the page's footer binds to, and the state machine asks it whether it has to be shown
    /// and whether its input is valid.
    /// </summary>
    public abstract class PageBase : UserControl, INotifyPropertyChanged
    {
        private readonly ViewModel _viewModel;
        private readonly InstallationModel _installationModel;
        private readonly Settings _settings;
        private readonly StateMachine _stateMachine;
        private readonly bool _doNotGetInstallationHints;

        private bool _leftButtonEnabled;
        /// <summary>
        /// Left and right buttons start Hidden, so they keep their place in the footer; the options
        /// button starts Collapsed and takes no space until a page shows it.
        /// </summary>
        private Visibility _leftButtonVisible = Visibility.Hidden;
        private string _leftButtonText;
        private ICommand _leftButtonCommand;
        private bool _rightButtonEnabled;
        private Visibility _rightButtonVisible = Visibility.Hidden;
        private string _rightButtonText;
        private ICommand _rightButtonCommand;
        private bool _optionsButtonEnabled;
        private Visibility _optionsButtonVisible = Visibility.Collapsed;
        private string _optionsButtonText;
        private ICommand _optionsButtonCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Built this way, StateMachine stays null and the page cannot reach other pages through
        /// it.
        /// </summary>
        protected PageBase(ViewModel viewModel, InstallationModel installationModel, Settings settings)
            : this(viewModel, installationModel, settings, null)
        {
        }

        protected PageBase(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine)
            : this(viewModel, installationModel, settings, stateMachine, false)
        {
        }

        protected PageBase(ViewModel viewModel, InstallationModel installationModel, Settings settings, StateMachine stateMachine, bool doNotGetInstallationHints)
        {
            _viewModel = viewModel;
            _installationModel = installationModel;
            _settings = settings;
            _stateMachine = stateMachine;
            _doNotGetInstallationHints = doNotGetInstallationHints;
        }

        public ViewModel ViewModel => _viewModel;

        public InstallationModel InstallationModel => _installationModel;

        public Settings Settings => _settings;

        public StateMachine StateMachine => _stateMachine;

        public Dictionary<string, string> StringResource => _installationModel.StringResource;

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, so the footer
        /// bindings refresh on every assignment.
        /// </summary>
        public bool LeftButtonEnabled { get => _leftButtonEnabled; set { _leftButtonEnabled = value; OnPropertyChanged(nameof(LeftButtonEnabled)); } }

        public Visibility LeftButtonVisible { get => _leftButtonVisible; set { _leftButtonVisible = value; OnPropertyChanged(nameof(LeftButtonVisible)); } }

        public string LeftButtonText { get => _leftButtonText; set { _leftButtonText = value; OnPropertyChanged(nameof(LeftButtonText)); } }

        public ICommand LeftButtonCommand { get => _leftButtonCommand; set { _leftButtonCommand = value; OnPropertyChanged(nameof(LeftButtonCommand)); } }

        public bool RightButtonEnabled { get => _rightButtonEnabled; set { _rightButtonEnabled = value; OnPropertyChanged(nameof(RightButtonEnabled)); } }

        public Visibility RightButtonVisible { get => _rightButtonVisible; set { _rightButtonVisible = value; OnPropertyChanged(nameof(RightButtonVisible)); } }

        public string RightButtonText { get => _rightButtonText; set { _rightButtonText = value; OnPropertyChanged(nameof(RightButtonText)); } }

        public ICommand RightButtonCommand { get => _rightButtonCommand; set { _rightButtonCommand = value; OnPropertyChanged(nameof(RightButtonCommand)); } }

        public bool OptionsButtonEnabled { get => _optionsButtonEnabled; set { _optionsButtonEnabled = value; OnPropertyChanged(nameof(OptionsButtonEnabled)); } }

        public Visibility OptionsButtonVisible { get => _optionsButtonVisible; set { _optionsButtonVisible = value; OnPropertyChanged(nameof(OptionsButtonVisible)); } }

        public string OptionsButtonText { get => _optionsButtonText; set { _optionsButtonText = value; OnPropertyChanged(nameof(OptionsButtonText)); } }

        public ICommand OptionsButtonCommand { get => _optionsButtonCommand; set { _optionsButtonCommand = value; OnPropertyChanged(nameof(OptionsButtonCommand)); } }

        /// <summary>
        /// Called once after all pages exist, so a page can ask the state machine for its neighbours.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Overload for pages handed the state machine here; the base does nothing, and MainWindow
        /// calls only the parameterless Initialize.
        /// </summary>
        public virtual void Initialize(StateMachine stateMachine)
        {
        }

        /// <summary>
        /// By default a page is always part of the flow; override to skip it for given settings.
        /// </summary>
        public virtual bool HasToBeShown(Settings settings)
        {
            return true;
        }

        /// <summary>
        /// By default any input is accepted.
        /// </summary>
        public virtual bool Validate()
        {
            return true;
        }

        public virtual void OnValidationFailed()
        {
        }

        public virtual void SetActionSpecificText(LaunchAction action)
        {
        }

        /// <summary>
        /// Lets the user pick a folder, starting at the current one; a cancelled dialog keeps it.
        /// </summary>
        protected string PathSelection(string currentPath)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = currentPath;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return dialog.SelectedPath;
                }
            }
            return currentPath;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null until a binding subscribes, so nothing is raised before
            // that.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
