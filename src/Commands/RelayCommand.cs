/*
 * General command that wraps an execute delegate and an optional predicate. With no predicate,
 * CanExecute returns true. CanExecuteChanged handlers are attached to
 * CommandManager.RequerySuggested, so WPF re-queries them when its command manager detects
 * relevant input changes.
 */
using System;
using System.Windows.Input;

namespace CalmeRel.Commands
{
    public class RelayCommand : ICommand
    {
        private Action<object> execute;

        private Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
