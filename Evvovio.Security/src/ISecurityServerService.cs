using Evvovio.Security.Model;

namespace Evvovio.Security;

/// <summary>
/// Interface for all security services implemented in the server. The server service
/// has the possibility to check access rights and to determine allowed or denied actions for users.
/// The security is determined based on the provided rights. As a security provider is only allowed
/// to Read data that it is explicitly allowed to, server searches need to add according constraints
/// to the search expression. Therefore the <see cref="ProvidesReadRights"/> property is introduced.
/// If it is 'true', the provider claims to add those constraints. Therefore also save operations
/// can assume that a Read on a deleted item is denied. Otherwise, if a security provider does not
/// provide the rights during search, a delete operation will first ask for 'Delete'
/// rights assuming that an access error is returned, if the object does not exist.
/// Additionally save operations will first check whether an object already exists when
/// the data is about to be saved, such that update rights can be checked. If the data does
/// not yet exist, only create rights are checked which is matter for compliance.
/// </summary>
public interface ISecurityServerService
{
    /// <summary>
    /// Raised when security has changed (typically due to a logon/logoff).
    /// </summary>
    event EventHandler<RightsChangedEventArgs>? SecurityChanged;

    /// <summary>
    /// Gets or sets a value indicating whether security is enabled or disabled. This
    /// is a central setting that should be available for all using services.
    /// </summary>
    bool IsSecurityEnabled { get; set; }

    /// <summary>
    /// Gets a value indicating whether the provider checks read rights
    /// against the data.
    /// </summary>
    bool ProvidesReadRights { get; }

    /// <summary>
    /// Invalidates the cache for all users such that rights are requested for all users.
    /// </summary>
    void Invalidate();

    /// <summary>
    /// Invalidates the cache for a certain user such that rights are requested for the user.
    /// </summary>
    /// <param name="userId">The id of the user for which to invalidate</param>
    void Invalidate(object? userId);

    /// <summary>
    /// Determines whether a certain transaction (action) can be performed reagrding the user
    /// that is assigned to the security service.
    /// </summary>
    /// <param name="rightId">Unique identifier of the action that needs to be performed.</param>
    /// <param name="userId">The user that intends to perform the action.</param>
    /// <returns>True, if the action can be performed; otherwise, false.</returns>
    bool HasActionRight(
        int rightId,
        object? userId);

    /// <summary>
    /// Determines whether a certain transaction (action) can be performed on a certain
    /// organizational unit regarding the user that is assigned to the security service.
    /// </summary>
    /// <param name="rightId">Unique identifier of the action that needs to be performed.</param>
    /// <param name="organizationalUnitId">Optional identifier that determines the organizational
    /// unit where the action is going to be performed.</param>
    /// <param name="userId">The user that intends to perform the action.</param>
    /// <returns>True, if the action can be performed; otherwise, false.</returns>
    bool HasActionRight(
        int rightId,
        object? organizationalUnitId,
        object? userId);

    /// <summary>
    /// Determines whether a certain right (visual element) is allowed for the user.
    /// </summary>
    /// <param name="rightId">Unique identifier of the right that is being checked.</param>
    /// <param name="userId">The user for which the right must be checked.</param>
    /// <returns>True, if the right is set to allowed; otherwise false.</returns>
    bool HasVisualRight(
        string rightId,
        object? userId);

    /// <summary>
    /// Determines whether a certain item may be handled by the defined action for the
    /// user that is assigned to the security service.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="action">The action that should be applied to the instance.</param>
    /// <param name="userId">The user for which the action must be checked.</param>
    /// <returns>True, if the action can be applied to the instance; otherwise false.</returns>
    bool HasDataRight(
        object item,
        DataAction action,
        object? userId);

    /// <summary>
    /// Determines whether a certain field in an item may be handled by the defined action
    /// for the user that is assigned to the security service.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="action">The action that should be applied to the instance.</param>
    /// <param name="fieldName">The name of the field that is acccessed.</param>
    /// <param name="userId">The user for which the action must be checked.</param>
    /// <returns>True, if the action can be applied to the instance; otherwise false.</returns>
    public bool HasFieldRight(
        object item,
        FieldAction action,
        string fieldName,
        object? userId);

    /// <summary>
    /// Determines whether a certain value for a field in an item may be set.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="fieldName">The name of the field that should be checked.</param>
    /// <param name="value">The desired value that should be set in the instance.</param>
    /// <param name="userId">The user for which the action must be checked.</param>
    /// <returns>True, if the field can be set to a value; otherwise false.</returns>
    bool IsFieldValueAllowed(
        object item,
        string fieldName,
        object? value,
        object? userId);

    /// <summary>
    /// Gets the complete raw (assigned) rights for a user. This is typically used
    /// for a permission management.
    /// </summary>
    /// <param name="userId">The user id for which to get the raw rights.</param>
    /// <returns>The rights that are raw assigned to the given user.</returns>
    RightsSet? GetRawRights(object userId);

    /// <summary>
    /// Gets the full raw (assigned) rights for a user in an effective rights set.
    /// This is typically used for a permission management.
    /// </summary>
    /// <param name="userId">The user id for which to get the raw rights.</param>
    /// <returns>The rights that are raw assigned to the given user.</returns>
    EffectiveRightsSet? GetEffectiveRights(object userId);
}
