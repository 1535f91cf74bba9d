/*
 * Wraps an Action<object> as an ICommand that can always execute. CanExecuteChanged is never
 * raised, and a null action makes Execute do nothing.
 */
using System;
using System.Windows.Input;

namespace DuoSerialKeyboardEmulator.Helpers
{
	public class DelegateCommand : ICommand
	{
		// Action to execute
		private Action<object> execute;

		public event EventHandler CanExecuteChanged;

		// Constructor
		public DelegateCommand(Action<object> executeMethod)
		{
			execute = executeMethod;
		}

		public bool	CanExecute(object param)
		{
			return true;
		}

		public void	Execute(object param)
		{
			if (execute != null)
				execute(param);
		}
	}
}
