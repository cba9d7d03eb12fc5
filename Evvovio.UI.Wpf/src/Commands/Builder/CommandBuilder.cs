using System;

namespace Evvovio.UI.Wpf.Commands.Builder
{
	public class CommandBuilder : ICommandBuilder
	{
		public Action<Exception>? ErrorHandler { get; set; }

		/// <summary>
		/// The command takes the error handler set at the time it is built.
		/// </summary>
		public RelayCommand RelayCommand(Action<object> executeAction, Predicate<object>? canExecutePredicate)
		{
			return new RelayCommand(executeAction, canExecutePredicate) { ErrorHandler = this.ErrorHandler };
		}
	}
}
