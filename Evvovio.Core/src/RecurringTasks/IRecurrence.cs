using System;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// Tells when a recurring task runs next.
    /// </summary>
    public interface IRecurrence
    {
        /// <summary>
        /// Gets the duration until the next run, or null when the task does not run again.
        /// </summary>
        TimeSpan? DurationUntilNextRecurrence();
    }
}
