using System;
using System.Windows.Input;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// A command that runs an action on its CommandParameter (for example the owner window).
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <param name="execute">The action to run on the parameter.</param>
        /// <param name="canExecute">Whether the command may run for the parameter; null means always.</param>
        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            _execute(Cast(parameter));
        }

        private static T Cast(object parameter)
        {
            // WPF passes null while a CommandParameter binding is not yet resolved.
            return parameter == null ? default(T) : (T)parameter;
        }
    }
}
