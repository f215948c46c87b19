/*
 * Adapts delegates to WPF's ICommand. Execute calls the stored action, and CanExecute calls the
 * optional predicate or answers true when none was given. Both classes hook CanExecuteChanged to
 * CommandManager.RequerySuggested, so bound controls re-query availability whenever WPF raises
 * that global event, not when the command itself signals a change.
 */
using System;
using System.Windows.Input;

namespace RealOptionsTool.Commands
{
    public class CommandWithClassParam<T> : ICommand where T : class
    {
        Action<T> execute;
        Func<T, bool> enabled;

        public CommandWithClassParam(Action<T> execute, Func<T, bool> enabled = null)
        {
            this.execute = execute;
            this.enabled = enabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (enabled == null)
                return true;
            // The `as` cast turns a parameter that is not a T into null instead of throwing, so
            // the predicate and the action must both cope with null.
            return enabled(parameter as T);
        }

        public void Execute(object parameter)
        {
            execute(parameter as T);
        }
    }

    class SimpleCommand : ICommand
    {
        Action execute;
        Func<bool> enabled;

        public SimpleCommand(Action execute, Func<bool> enabled = null)
        {
            this.execute = execute;
            this.enabled = enabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            if (enabled == null)
                return true;
            return enabled();
        }

        public void Execute(object parameter)
        {
            // The command parameter is ignored.
            execute();
        }
    }
}
