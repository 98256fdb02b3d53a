/*
 * Command for WPF bindings that runs a parameterless action and ignores the command parameter.
 * Without a predicate it is always enabled. It is re-queried through
 * CommandManager.RequerySuggested rather than through an event of its own.
 */
using System;
using System.Windows.Input;

namespace FensaRix.Infrastructure.UI.LoyaltyActionsWindow
{
	public class RelayCommand : ICommand
	{
		#region Fields

		private readonly Action _execute;

		private readonly Func<bool> _canExecute;

		#endregion

		public RelayCommand(Action execute, Func<bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		#region ICommand Members

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute();
		}

		public void Execute(object parameter)
		{
			_execute();
		}

		#endregion
	}
}
