/*
 * ICommand that forwards CanExecute and Execute to the stored delegates after converting the
 * parameter to T. CanExecuteChanged reaches its handlers both through WPF's CommandManager requery
 * and through RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace IDUserControlLib.ViewModels.Commands
{
    /// <summary>
    /// Command that relays Execute/CanExecute to the delegates handed in by the view model, the
    /// command parameter handed on as T.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;
        private EventHandler canExecuteChanged;

        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Each handler is kept twice: WPF calls it on its own requery, and
            // RaiseCanExecuteChanged calls it on demand.
            add { canExecuteChanged += value; CommandManager.RequerySuggested += value; }
            remove { canExecuteChanged -= value; CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return canExecute == null || canExecute(Convert(parameter));
        }

        public void Execute(object parameter)
        {
            execute(Convert(parameter));
        }

        public void RaiseCanExecuteChanged()
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private static T Convert(object parameter)
        {
            // Null becomes default(T), for example false for bool or 0 for int.
            if (parameter == null)
                return default(T);
            // For T object, as in RelayCommand, every non-null parameter returns here unchanged.
            if (parameter is T typed)
                return typed;
            // XAML hands CommandParameter="True" over as a string.
            return (T)System.Convert.ChangeType(parameter, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
