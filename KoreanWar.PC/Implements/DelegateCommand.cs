using System;
using System.Windows.Input;

namespace KoreanWar.PC.Implements
{
    /// <summary>
    /// An ICommand that runs the given action with the command parameter; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        // CanExecute never changes, so nothing is kept for this event.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
