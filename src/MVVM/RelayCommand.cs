/*
 * Adapts a parameterless action and an optional guard to ICommand for bindings; Execute and
 * CanExecute ignore the command parameter, and Execute runs the action without checking the guard.
 */
using System;
using System.Windows.Input;

namespace Intel.SELVILIN.MVVM
{
    /// <summary>
    /// Command that runs an action; without a can-execute function it can always run.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Subscribing hooks CommandManager.RequerySuggested, so WPF decides when CanExecute is
        /// asked again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return null == _canExecute || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
