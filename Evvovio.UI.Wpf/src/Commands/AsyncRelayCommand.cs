/*
 * Adapts a Task-returning delegate into an AsyncCommandBase command; the parameterless constructor
 * wraps its delegate so the command parameter is ignored.
 */
using System.Threading.Tasks;
using Evvovio.Core;

namespace Evvovio.UI.Wpf.Commands
{
	public class AsyncRelayCommand : AsyncCommandBase
	{
		private readonly System.Func<object, Task> executeAction;

		public AsyncRelayCommand(System.Func<object, Task> executeAction)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			this.executeAction = executeAction;
		}

		public AsyncRelayCommand(System.Func<Task> executeAction)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			this.executeAction = (x) => executeAction();
		}

		protected override async Task ExecuteAsyncInternal(object parameter)
		{
			// Continuations resume on the captured context, normally the UI thread.
			await this.executeAction(parameter).ConfigureAwait(true);
		}
	}
}
