namespace SeldaRen.Tests;

/// <summary>
/// The test classes share one started server.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerProcess>
{
}
