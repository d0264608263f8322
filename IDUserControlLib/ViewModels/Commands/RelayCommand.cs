using System;

namespace IDUserControlLib.ViewModels.Commands
{
    /// <summary>
    /// Command that relays Execute/CanExecute to the delegates handed in by the view model
    /// (the untyped form of <see cref="RelayCommand{T}"/>).
    /// </summary>
    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }
    }
}
