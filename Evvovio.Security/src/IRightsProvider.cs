using Evvovio.Security.Model;

namespace Evvovio.Security;

/// <summary>
/// Interface for a class that provides access to rights for given user. The rights provider
/// can e.g. read different sources to determine the rights. The 'null' user id represents the
/// default case such that a default rights set can be given, that applies for e.g. guests
/// or unknown users.
/// </summary>
public interface IRightsProvider
{
    /// <summary>
    /// An event that is raised when the rights have changed for a certain user. If the used
    /// user ids in the rights set are null, the event applies to 'all users'/'default case'.
    /// </summary>
    event EventHandler<RightsChangedEventArgs>? RightsChanged;

    /// <summary>
    /// Gets a value indicating whether the provider checks read rights
    /// against the data.
    /// </summary>
    bool ProvidesReadRights { get; }

    /// <summary>
    /// Invalidates the full cache for all users.
    /// </summary>
    void Invalidate();

    /// <summary>
    /// Invalidates the cache for a certain known user (null refers to the unknown user).
    /// </summary>
    /// <param name="userId">The user id, for which to invalidate the cache.</param>
    void Invalidate(object? userId);

    /// <summary>
    /// Retrieves a set of rights assigned to a given user. The 'null' user id represents the
    /// default case such that a default rights set can be given, that applies for e.g. guests
    /// or unknown users.
    /// </summary>
    /// <param name="userId">The user id. Can be null to indicate the default rights.</param>
    /// <returns>The compiled set of rights.</returns>
    RightsSet GetRights(object? userId);
}
