namespace Evvovio.Data.Extensions;

/// <summary>
/// Twin of the Entity Framework Core class of the same name, the target of database functions
/// that are mapped by name onto its functions.
/// </summary>
public sealed class DbFunctions
{
    private DbFunctions()
    {
    }
}
