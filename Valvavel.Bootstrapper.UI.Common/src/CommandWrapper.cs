using System;
using System.Windows.Input;

namespace Valvavel.Bootstrapper.UI.Common
{
    /// <summary>
    /// Runs an action first and then the wrapped command, e.g. inserting a page before Next moves on.
    /// </summary>
    public class CommandWrapper : ICommand
    {
        private readonly ICommand _command;
        private readonly Action _before;

        public CommandWrapper(ICommand command, Action before)
        {
            _command = command;
            _before = before;
        }

        public event EventHandler CanExecuteChanged
        {
            add { _command.CanExecuteChanged += value; }
            remove { _command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _before?.Invoke();
            _command.Execute(parameter);
        }
    }
}
