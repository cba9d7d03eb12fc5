using System;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// A task which gets executed regularly.
    /// </summary>
    public class RecurringTask
    {
        private readonly Action action;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringTask"/> class.
        /// </summary>
        /// <param name="action">The action to be executed.</param>
        /// <param name="recurrence">The recurrence.</param>
        public RecurringTask(Action action, IRecurrence recurrence)
        {
            // Both arguments are required; RecurringTask instances are used as dictionary keys by
            // reference.
            this.action = ArgumentGuard.ThrowIfNull(action);
            Recurrence = ArgumentGuard.ThrowIfNull(recurrence);
        }

        /// <summary>
        /// Gets or sets the recurrence.
        /// </summary>
        public IRecurrence Recurrence { get; set; }

        /// <summary>
        /// Gets or sets a tag which will be used for logging.
        /// </summary>
        public object? Tag { get; set; }

        /// <summary>
        /// Executes the task.
        /// </summary>
        public void Execute()
        {
            // Exceptions from the action reach the caller unhandled.
            action();
        }
    }
}
