namespace Evvovio.Data;

/// <summary>
/// Gives facts about the database behind the entity types.
/// </summary>
public interface IDatabaseInformationProvider
{
    /// <summary>
    /// Gets the name of the table that stores the type or interface, or null if none does.
    /// </summary>
    string GetTableName(Type type);
}
