/*
 * Adapts an Action<object> to WPF's ICommand so a view can bind a command to a delegate.
 * CanExecute returns true for every parameter, and Execute passes a non-null parameter straight to
 * the wrapped action.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    class RelayCommand : ICommand
    {
        private Action<object> _action;

        public RelayCommand(Action<object> action)
        {
            this._action = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter) //code to run when clicked
        {
            if (parameter != null)
            {
                _action(parameter);
                return;
            }
            _action("Hello World");
        }
    }
}
