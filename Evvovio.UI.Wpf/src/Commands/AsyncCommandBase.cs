/*
 * Base for commands whose work is asynchronous: ExecuteAsync returns the task, while
 * ExecuteCommand starts it without awaiting. A negated executing condition joins the inherited
 * condition list, so CanExecute is false while a run is in progress. Each run wraps the derived
 * task in a TaskInfo and announces it through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Serilog.Events;

using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;

using Evvovio.UI.Wpf.Localization;

namespace Evvovio.UI.Wpf.Commands
{
	public abstract class AsyncCommandBase : ConditionCommandBase, IAsyncCommand
	{
		private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

		protected abstract Task ExecuteAsyncInternal(object parameter);

		private readonly CustomCondition isExecutingCondition = new CustomCondition(Localizer.Localize("Command is executing."), false);

		public TaskInfo TaskInfo { get; private set; } = TaskInfo.Empty;

		protected AsyncCommandBase()
		{
			// CanExecute when task is done
			this.Conditions.Add(isExecutingCondition.Not);
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public Func<Exception, Task>? AsyncErrorHandler { get; set; }

		public ICondition IsExecutingCondition => isExecutingCondition;

		public Task ExecuteAsync(object parameter)
		{
			// Throws synchronously, before any task exists; when reached through Execute, the base
			// class catches it.
			if(!CanExecute(parameter)) throw new InvalidOperationException(Localizer.Localize("Command cannot be executed"));

			return this.ExecuteAsyncWithoutCanExecuteCheck(parameter);
		}

		protected override void ExecuteCommand(object parameter)
		{
			this.ExecuteAsync(parameter).DoNotAwait();
		}

		private async Task ExecuteAsyncWithoutCanExecuteCheck(object parameter)
		{
			try
			{
				// Set before ExecuteAsyncInternal starts, so the command is disabled during the
				// run; finally clears it whatever the outcome.
				isExecutingCondition.State = true;
				TaskInfo = new TaskInfo(this.ExecuteAsyncInternal(parameter));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaskInfo)));

				// Cancellation ends the run silently; other exceptions go to AsyncErrorHandler if
				// set, else ErrorHandler if set, else fault the returned task.
				await this.TaskInfo.RunAndWatchTaskAsync().ConfigureAwait(true);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex) when (AsyncErrorHandler != null)
			{
				await AsyncErrorHandler(ex).ConfigureAwait(true);
			}
			catch (Exception ex) when (ErrorHandler != null)
			{
				ErrorHandler(ex);
			}
			finally
			{
				isExecutingCondition.State = false;
			}
		}
	}
}
