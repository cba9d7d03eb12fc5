using System;

namespace Evvovio.UI.Wpf.Commands.Builder
{
	/// <summary>
	/// Builds commands that hand their exceptions to ErrorHandler.
	/// </summary>
	public interface ICommandBuilder
	{
		Action<Exception>? ErrorHandler { get; set; }

		RelayCommand RelayCommand(Action<object> executeAction, Predicate<object>? canExecutePredicate);
	}
}
