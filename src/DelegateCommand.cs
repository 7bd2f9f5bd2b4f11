/*
 * Lets a view bind a button to two delegates: CanExecute and Execute pass the view's parameter
 * straight to the predicate and action given to the constructor.
 */
using System;
using System.Windows.Input;

namespace SimpleMVVMFileUpload
{
    /// <summary>An ICommand that calls the given action, allowed while the given predicate says so.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;

        /// <summary>
        /// Neither delegate is checked here, so a null one throws NullReferenceException only when
        /// it is first called.
        /// </summary>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _Execute(parameter);
        }
    }
}
