using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;

namespace Torritix.Clarity.MVVM
{
    /// <summary>
    /// A command that runs an action. WPF asks CanExecute again whenever its CommandManager
    /// suggests a requery (after user input).
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        private readonly SynchronizationContext _context;
        private readonly int _threadId;
        private EventHandler _canExecuteChanged;

        /// <param name="execute">The action to run.</param>
        /// <param name="canExecute">Whether the command may run; null means always.</param>
        /// <param name="raiseCanExecuteOnPropertyChange">Also raise CanExecuteChanged whenever
        /// the object that owns canExecute (a view model) raises PropertyChanged, so a state
        /// change made off the user's input (a service callback) enables or disables the command.</param>
        public DelegateCommand(Action execute, Func<bool> canExecute = null, bool raiseCanExecuteOnPropertyChange = false)
        {
            _execute = execute;
            _canExecute = canExecute;
            _context = SynchronizationContext.Current;
            _threadId = Thread.CurrentThread.ManagedThreadId;

            if (raiseCanExecuteOnPropertyChange && canExecute?.Target is INotifyPropertyChanged owner)
            {
                owner.PropertyChanged += (sender, e) => RaiseCanExecuteChanged();
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        /// <summary>
        /// Raises CanExecuteChanged on the thread that created the command (the UI thread), since
        /// the bound controls may only be touched there.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            if (_context == null || _threadId == Thread.CurrentThread.ManagedThreadId)
            {
                _canExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _context.Post(state => _canExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
        }
    }
}
