/*
 * Wraps delegates as a WPF ICommand: Execute calls the action, and CanExecute calls the predicate
 * or returns true when none was given.
 */
using System;
using System.Windows.Input;

namespace SimHub.Plugins.ChartingWindow {
	internal class RelayCommand : ICommand {
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public RelayCommand(Action<object> execute) : this(execute, null) {
		}

		public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter) {
			return _canExecute?.Invoke(parameter) ?? true;
		}

		public event EventHandler CanExecuteChanged {
			// Availability is re-queried whenever WPF's CommandManager suggests it, not when the
			// predicate's inputs change.
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public void Execute(object parameter) {
			_execute(parameter);
		}
	}
}
