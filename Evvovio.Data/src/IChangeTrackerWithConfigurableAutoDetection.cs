namespace Evvovio.Data;

/// <summary>
/// A change tracker whose automatic change detection can be switched off and run by hand.
/// </summary>
public interface IChangeTrackerWithConfigurableAutoDetection : IChangeTracker
{
    bool IsAutoDetectChangesEnabled { get; set; }

    void DetectChanges();
}
