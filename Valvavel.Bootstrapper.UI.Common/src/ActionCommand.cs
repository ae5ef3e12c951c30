using System;
using System.Windows.Input;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// A command that runs the given action; it can always execute.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action<object> _action;

        public ActionCommand(Action<object> action)
        {
            _action = action;
        }

        /// <summary>
        /// CanExecute never changes, so this only forwards to CommandManager.RequerySuggested to
        /// let WPF re-query as usual; the command keeps no handler list of its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // A null action makes Execute do nothing.
            _action?.Invoke(parameter);
        }
    }
}
