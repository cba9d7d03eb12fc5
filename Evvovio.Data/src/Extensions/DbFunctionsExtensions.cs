namespace Evvovio.Data.Extensions;

/// <summary>
/// Database functions of <see cref="DbFunctions"/>; each is mapped onto its Entity Framework Core
/// twin of the same name and parameter types. No part uses one yet.
/// </summary>
public static class DbFunctionsExtensions
{
}
