namespace Evvovio.Security;

/// <summary>
/// Interface for a class that returns the ID of a user program objectn this is typically a string
/// but could also be a GUID or a short, int or long or any other unique ID type.
/// </summary>
public interface IUserResolver
{
    /// <summary>
    /// Gets the user id of the user program object.
    /// </summary>
    /// <param name="user">The user instance.</param>
    /// <returns>The user id of the given user program object.</returns>
    object GetUserId(object user);
}
