/*
 * Runs an asynchronous delegate that receives a cancellation token, and exposes a companion
 * CancelCommand that can cancel the run in progress. Each run creates its own token source, arms
 * the cancel command for that source, and disarms it again when the delegate finishes or throws.
 */
using System.Threading;
using System.Threading.Tasks;

using Evvovio.Core;

namespace Evvovio.UI.Wpf.Commands
{
	public class AsyncCancellableRelayCommand : AsyncCommandBase
	{
		private readonly System.Func<object,CancellationToken, Task> executeAction;

		public AsyncCancellableRelayCommand(System.Func<object, CancellationToken, Task> executeAction)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			this.executeAction = executeAction;
		}

		public AsyncCancellableRelayCommand(System.Func<CancellationToken, Task> executeAction)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			this.executeAction = (param, cancelToken) => executeAction(cancelToken);
		}

		private readonly RelayCommand cancelCommand = new RelayCommand
		(
			_ => { },
			_ => false
		);

		public System.Windows.Input.ICommand CancelCommand
		{
			get { return this.cancelCommand; }
		}

		protected override async Task ExecuteAsyncInternal(object parameter)
		{
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				try
				{
					// Armed before the delegate is awaited, so cancelling works from the start;
					// CanExecute of the cancel command turns false once cancellation has been
					// requested.
					this.cancelCommand.SetAction(_ => cancellationTokenSource.Cancel(), _ => !cancellationTokenSource.IsCancellationRequested);

					await this.executeAction(parameter, cancellationTokenSource.Token).ConfigureAwait(true);
				}
				finally
				{
					this.cancelCommand.SetAction(_ => { }, _ => false);
				}
			}
		}
	}
}
