/*
 * Checks RecurringTaskService with short intervals and a ten-second cap on waits. An interval task
 * keeps running after its first run throws and stops once it is removed. A one-time run that falls
 * due during maintenance mode is held until the mode is switched off.
 */
using Evvovio.Core.RecurringTasks;
using Xunit;

namespace Evvovio.Core.Tests;

public class RecurringTaskTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task TaskFiresRepeatedly_AlsoAfterAFailedRun_UntilRemoved()
    {
        using var service = new RecurringTaskService();
        var runs = 0;
        var twice = new TaskCompletionSource();
        // The first run fails; the task runs again all the same.
        var task = new RecurringTask(
            () =>
            {
                // Interlocked keeps the count exact while runs fire on other threads; run 1 throws
                // and run 2 completes the source.
                var run = Interlocked.Increment(ref runs);
                if (run == 1) throw new InvalidOperationException("first run fails");
                if (run == 2) twice.TrySetResult();
            },
            new IntervalRecurrence(TimeSpan.FromMilliseconds(20)));

        service.AddTask(task);
        await twice.Task.WaitAsync(Timeout);
        service.RemoveTask(task);
        // The snapshot is taken right after removal; the 200 ms wait spans about ten 20 ms
        // intervals, so further runs would show.
        var afterRemove = Volatile.Read(ref runs);
        await Task.Delay(200);

        Assert.Empty(service.RecurringTasks);
        // At most a run that was already under way when the task was removed.
        Assert.InRange(Volatile.Read(ref runs), afterRemove, afterRemove + 1);
    }

    [Fact]
    public async Task RunDueInMaintenanceModeIsDeferredUntilItEnds()
    {
        using var service = new RecurringTaskService { MaintenanceMode = true };
        var runs = 0;
        service.AddTask(new RecurringTask(() => Interlocked.Increment(ref runs), new OneTimeOccurence(TimeSpan.FromMilliseconds(10))));
        // 300 ms is well past the 10 ms due time, so outside maintenance mode the run would
        // already have happened.
        await Task.Delay(300);
        Assert.Equal(0, runs);

        service.MaintenanceMode = false;

        Assert.Equal(1, runs);
    }
}
