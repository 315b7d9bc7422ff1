using System;
using System.Windows.Input;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// ICommand that wraps delegates. When no predicate is given, CanExecute is always true.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// The command parameter is discarded, so bindings that pass a CommandParameter need the
        /// Action&lt;object&gt; overload.
        /// </summary>
        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = _ => execute();
            _canExecute = canExecute == null ? null : _ => canExecute();
        }

        /// <summary>
        /// Nothing in this class raises this event, so bound controls check CanExecute only when
        /// they first bind.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
