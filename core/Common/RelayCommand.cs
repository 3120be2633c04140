/*
 * Wraps a parameterless action as an ICommand that is always enabled; the command parameter is
 * ignored.
 */
using System;
using System.Windows.Input;

namespace CydaRel.Tracker.Core.Common
{
    /// <summary>A command for a view's button, running a view model's action.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        /// <summary>
        /// There is no null check here, so a null action fails only when the command runs.
        /// </summary>
        public RelayCommand(Action execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Handlers are dropped, since CanExecute never changes and nothing ever needs to be
        /// notified.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
