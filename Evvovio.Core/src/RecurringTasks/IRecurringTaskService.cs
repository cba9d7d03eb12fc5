using System.Collections.Generic;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// Runs tasks regularly.
    /// </summary>
    public interface IRecurringTaskService
    {
        /// <summary>
        /// Gets the registered tasks.
        /// </summary>
        IEnumerable<RecurringTask> RecurringTasks { get; }

        /// <summary>
        /// Gets or sets if the maintenance mode is active. Tasks that come due meanwhile run when it ends.
        /// </summary>
        bool MaintenanceMode { get; set; }

        /// <summary>
        /// Adds a task and schedules it.
        /// </summary>
        void AddTask(RecurringTask task);

        /// <summary>
        /// Removes a task and stops it.
        /// </summary>
        void RemoveTask(RecurringTask task);
    }
}
