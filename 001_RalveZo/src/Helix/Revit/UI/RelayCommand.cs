/*
 * Wraps a delegate and an optional predicate as a WPF ICommand, so a view model can hand plain
 * methods to bound controls. CanExecute defers to the predicate. Requests to re-check the enabled
 * state come from WPF's CommandManager, not from this class.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace RalveZo.Helix.Revit.UI
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        { }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null) throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always execute.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
