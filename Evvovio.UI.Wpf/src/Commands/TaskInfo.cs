using System.Threading.Tasks;

namespace Evvovio.UI.Wpf.Commands
{
	/// <summary>
	/// Watches the task of one command run. See http://www.codeproject.com/Articles/662054/WPF-Asynchronous-Commands
	/// </summary>
	public sealed class TaskInfo
	{
		/// <summary>
		/// Stands for "no run yet": its task has already completed.
		/// </summary>
		public static readonly TaskInfo Empty = new TaskInfo(Task.CompletedTask);

		private readonly Task task;

		public TaskInfo(Task task)
		{
			this.task = task;
		}

		/// <summary>
		/// Completes when the task does; a fault or cancellation of the task is thrown here.
		/// </summary>
		public async Task RunAndWatchTaskAsync()
		{
			await this.task.ConfigureAwait(true);
		}
	}
}
