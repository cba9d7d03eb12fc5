/*
 * Runs each registered task on its own one-shot timer and reschedules it after every elapse from
 * the task's recurrence. While MaintenanceMode is on, elapsed tasks are queued instead of run,
 * each at most once, and the queue is drained on the thread that switches the mode off. A
 * recurrence returning null leaves the timer stopped while the task stays registered until
 * RemoveTask or Dispose.
 */
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Evvovio.Core.RecurringTasks
{
    /// <summary>
    /// An implementation of <see cref="IRecurringTaskService"/> which operates on the time intervals.
    /// </summary>
    /// <seealso cref="Evvovio.Core.RecurringTasks.IRecurringTaskService" />
    public sealed class RecurringTaskService : IRecurringTaskService, IDisposable
    {
        private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        private readonly ConcurrentDictionary<RecurringTask, Timer> tasksAndTimers = new ConcurrentDictionary<RecurringTask, Timer>();
        /// <summary>
        /// Used as a concurrent set of queued tasks; the values are always null, so a task elapsing
        /// several times during maintenance is queued once.
        /// </summary>
        private readonly ConcurrentDictionary<RecurringTask, object?> maintenanceTasksAndTimers = new ConcurrentDictionary<RecurringTask, object?>();

        private bool maintenanceMode;

        /// <inheritdoc />
        public IEnumerable<RecurringTask> RecurringTasks => tasksAndTimers.Keys;

        /// <inheritdoc />
        public bool MaintenanceMode
        {
            get => maintenanceMode;
            set
            {
                // Only a change from on to off drains the queue, and the flag is cleared after the
                // queued tasks have run.
                if (maintenanceMode && !value)
                {
                    // maintenance mode changed from true to false: run queued tasks
                    RunQueuedTasks();
                }

                maintenanceMode = value;
            }
        }

        /// <inheritdoc />
        public void AddTask(RecurringTask task)
        {
            _ = ArgumentGuard.ThrowIfNull(task);

            // Without auto-reset the timer fires once per Start, so each interval can come from a
            // fresh call to the recurrence.
            var timer = new Timer
            {
                AutoReset = false
            };
            // Keys use the task's reference equality, so adding the same instance twice throws.
            if (!tasksAndTimers.TryAdd(task, timer))
            {
                throw new InvalidOperationException(Localizer.Localize("Cannot add the task."));
            }

            // Hook up the Elapsed event for the timer. 
            timer.Elapsed += (s, e) =>
            {
                // An exception from Execute is logged and does not stop this task from running
                // again.
                if (!MaintenanceMode)
                {
                    try
                    {
                        task.Execute();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"'{task.Tag}' execution failed.");
                    }
                }
                else
                {
                    _ = maintenanceTasksAndTimers.TryAdd(task, null);
                }

                // Rescheduled whether the task ran, failed or was queued.
                RestartTimer(task.Recurrence, timer);
            };

            // The first run comes after the first duration, e.g. an IntervalRecurrence of 5
            // seconds first fires 5 seconds after AddTask.
            RestartTimer(task.Recurrence, timer);
        }

        /// <inheritdoc />
        public void RemoveTask(RecurringTask task)
        {
            // Removing an unknown task does nothing; disposing the timer stops further elapses.
            if (tasksAndTimers.TryRemove(task, out var timer))
            {
                timer.Dispose();
            }

            _ = maintenanceTasksAndTimers.TryRemove(task, out _);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            foreach (var timer in tasksAndTimers.Values)
            {
                timer.Dispose();
            }

            tasksAndTimers.Clear();
            maintenanceTasksAndTimers.Clear();
        }

        private static void RestartTimer(IRecurrence recurrence, Timer timer)
        {
            // A OneTimeOccurence of 10 seconds returns 10 seconds once and then null, so its task
            // runs once.
            var duration = recurrence.DurationUntilNextRecurrence();
            if (duration != null)
            {
                timer.Interval = duration.Value.TotalMilliseconds;
                timer.Start();
            }
        }

        private void RunQueuedTasks()
        {
            foreach (var task in maintenanceTasksAndTimers.Keys)
            {
                try
                {
                    task.Execute();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"'{task.Tag}' execution failed.");
                }

                // Removed even after a failure, so each queued run is attempted once; removing
                // while enumerating the concurrent dictionary is allowed.
                _ = maintenanceTasksAndTimers.TryRemove(task, out _);
            }
        }
    }
}
