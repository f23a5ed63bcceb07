/*
 * A WPF command that wraps a delegate to run and an optional predicate that decides whether it is
 * enabled.
 */
using System;
using System.Windows.Input;

namespace MViewer.Классы.Приложение
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Handlers go straight to CommandManager.RequerySuggested, so WPF re-queries CanExecute on
        /// its own. The class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        private Action<object> execute;
        private Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate, the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
