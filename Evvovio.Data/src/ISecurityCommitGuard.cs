namespace Evvovio.Data;

/// <summary>
/// Checks the changes of a commit against the rights of the user; a check throws
/// <see cref="DataSecurityException"/> when a change is not allowed.
/// </summary>
public interface ISecurityCommitGuard
{
    void SetUser(object user);

    void SetDataContext(IDataContext dataContext);

    void CheckNewItem(object item);

    void CheckFieldModification(object item, string field, object newValue);

    void CheckCollectionAdd(object parent, string field);

    void CheckCollectionRemove(object parent, string field);

    void CheckDeletedItem(object item);
}
