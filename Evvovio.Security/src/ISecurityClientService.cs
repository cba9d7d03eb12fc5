using Evvovio.Security.Model;

namespace Evvovio.Security;

/// <summary>
/// Enumerates the three different states of how a right can be determined from a
/// rights collection (right assignments).
/// </summary>
public enum RightsCollectionState
{
    /// <summary>
    /// Determines the state where a right has been found to be explicitly denied.
    /// </summary>
    Denied = 0,

    /// <summary>
    /// Determines the state where a right has been found to be explicitly allowed.
    /// </summary>
    Allowed = 1,

    /// <summary>
    /// Determines the state where no rights are assigned (etiher allow or deny).
    /// </summary>
    NoRights = 2
}

/// <summary>
/// Interface for all security services implemented in the client. The client service
/// has the possibility to check access rights and to determine allowed or denied actions
/// to improve security as no action should be allowed without the server approving it and system
/// load is therefore decreased.
/// </summary>
public interface ISecurityClientService
{
    /// <summary>
    /// Raised when security has changed (typically due to a logon/logoff).
    /// </summary>
    event EventHandler? SecurityChanged;

    /// <summary>
    /// Gets a value indicating whether security is enabled or disabled.
    /// </summary>
    bool IsSecurityEnabled { get; }

    /// <summary>
    /// Determines whether a certain transaction (action) can be performed on a certain
    /// organizational unit.
    /// </summary>
    /// <param name="rightId">Unique identifier of the action that needs to be performed.</param>
    /// <param name="organizationalUnitId">Optional identifier that determines the organizational
    /// unit where the action is going to be performed.</param>
    /// <returns>True, if the action can be performed; otherwise, false.</returns>
    bool HasActionRight(
        int rightId,
        object? organizationalUnitId = null);

    /// <summary>
    /// Determines whether a certain right (visual element) is allowed.
    /// </summary>
    /// <param name="rightId">Unique identifier of the right that is being checked.</param>
    /// <returns>True, if the right is set to allowed; otherwise false.</returns>
    bool HasVisualRight(string rightId);

    /// <summary>
    /// Determines whether a certain item may be handled by the defined action.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="action">The action that should be applied to the instance.</param>
    /// <returns>True, if the action can be applied to the instance; otherwise false.</returns>
    bool HasDataRight(
        object item,
        DataAction action);

    /// <summary>
    /// Determines whether a certain type can be created in a certain organizational unit.
    /// </summary>
    /// <param name="type">The type of the instance to create.</param>
    /// <param name="organizationalUnitId">The id of the organizational unit in which to create.</param>
    /// <returns>True, if the instance can be created; otherwise false.</returns>
    bool HasCreateRight(
        Type type,
        object? organizationalUnitId = null);

    /// <summary>
    /// Determines whether a certain field in an item may be handled by the defined action.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="action">The action that should be applied to the instance.</param>
    /// <param name="fieldName">The name of the field that should be handled.</param>
    /// <returns>True, if the action can be applied to the instance field; otherwise false.</returns>
    bool HasFieldRight(
        object item,
        FieldAction action,
        string fieldName);

    /// <summary>
    /// Determines whether a certain field in an item can be set to a certain value.
    /// </summary>
    /// <param name="item">The instance that is supposed to be checked.</param>
    /// <param name="fieldName">The name of the field that should be checked.</param>
    /// <param name="value">The desired value that should be set in the instance.</param>
    /// <returns>True, if the field can be set to a value; otherwise false.</returns>
    bool IsFieldValueAllowed(
        object item,
        string fieldName,
        object? value);

    /// <summary>
    /// Invalidates the rights that are kept in the client. This also gets rid of the fetched
    /// rights from the server to minimize memory usage.
    /// </summary>
    void InvalidateRights();
}
