/*
 * Runs a server with security switched on and checks how rights shape its answers: queries of
 * Akten filtered by read rights, a commit refused by the guard, and the client-side
 * SecurityClientService fetching and refreshing a user's rights. SecuredServerProcess writes a
 * licence file before the server starts, then inserts user CD, AB's rights entries and one Akt in
 * the area once the base start is done. Its tests share it through the "secured server"
 * collection. SecurityOffTests runs the same client service against the shared server without
 * security.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Evvovio.BusinessModel;
using Evvovio.Security;
using Microsoft.Data.Sqlite;

namespace SeldaRen.Tests;

/// <summary>
/// The server with security switched on and a licence file whose signature is wrong. AB may read
/// the case files of one security area and holds action right 12345; CD holds no rights.
/// </summary>
public class SecuredServerProcess : ServerProcess, IAsyncLifetime
{
    /// <summary>
    /// The same Area guid ties the Akt row to AB's rights entry; both inserts bind it as $area.
    /// </summary>
    public const string Area = "11111111-2222-3333-4444-555555555555";

    /// <summary>
    /// Written in the constructor, before InitializeAsync starts the server, so the licence is
    /// present at start.
    /// </summary>
    public SecuredServerProcess() => File.WriteAllText(Path.Combine(Folder, "Evvovio.lic2"),
        """{"Data":{"CustomerName":"Kanzlei","CustomerCode":"x","Created":"2026-01-01T00:00:00","Modules":[{"Id":0,"FloatingLicenses":5}]},"Signature":{"Hash":"AAAA"}}""");

    protected override bool IsSecurityEnabled => true;

    /// <summary>
    /// new hides the base method, and xUnit calls this one through the IAsyncLifetime this class
    /// lists again, so the base start runs before the inserts.
    /// </summary>
    public new async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // AB gets one entry on the area and action right 12345 with a NULL ACLID; CD gets no
        // entries at all.
        Execute("EvvovioTabellen", "INSERT INTO Sachbearbeiter (SB, Name, TNr) VALUES ('CD', 'Carl Dorn', '3'); INSERT INTO SecRechteEntries (ACLID, ACRID, SB, Zulassen, Verweigern) VALUES ($area, 7500, 'AB', 1, 0), (NULL, 12345, 'AB', 1, 0)");
        Execute("EvvovioDaten", "INSERT INTO Akten (Causa, ACLID) VALUES ('geheim', $area)");
    }

    /// <summary>
    /// Every statement may use $area, and the parameter is bound even when a statement does not use
    /// it.
    /// </summary>
    public void Execute(string database, string sql)
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, "databases", database + ".db")}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$area", Area);
        command.ExecuteNonQuery();
    }
}

[CollectionDefinition("secured server")]
public class SecuredServerCollection : ICollectionFixture<SecuredServerProcess>
{
}

[Collection("secured server")]
public class RightsTests
{
    private readonly SecuredServerProcess server;

    public RightsTests(SecuredServerProcess server) => this.server = server;

    [Theory]
    [InlineData("AB", 1)]
    [InlineData("CD", 0)]
    public async Task Query_OfAkten_IsFilteredByTheReadRights(string user, int count)
    {
        // AB sees exactly the one Akt in the area; CD sees none, so its result array is empty.
        using var client = await server.UserClient(user);
        using var response = await client.PostAsync("/crud/query?type=Akt", new StringContent(
            """{"$Type":"RootQuery","Type":{"$Id":1,"Name":"IAkt","Namespace":"Evvovio.BusinessModel","Assembly":"Evvovio.BusinessModel"}}""", Encoding.UTF8, "application/json"));

        Assert.Equal(count, JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetArrayLength());
    }

    [Fact]
    public async Task Commit_OfANewAkt_WithoutTheRightToCreate_IsRefusedByTheGuard()
    {
        using var client = await server.UserClient("AB");
        using var response = await client.PostAsync("/crud/commit", new StringContent(
            """{"WriteBack":true,"InsertOperations":[{"$Id":1,"$Type":"Akt","Causa":"neu"}],"UpdateOperations":[],"DeleteOperations":[]}""", Encoding.UTF8, "application/json"));

        // AB's entries allow reading, but creating an Akt is refused with 403 and the guard's
        // message as the body.
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal("Security error: User has no right to create item of type Akt", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SecurityClientService_FetchesTheRightsOfTheUser_AgainWhenInvalidated()
    {
        using var client = await server.UserClient("AB");
        var resolver = new TypeResolver();
        // One TypeResolver instance fills both resolver parameters.
        var security = new SecurityClientService(new HttpClientRightsProvider(client, typeof(Guid)), resolver, resolver);

        Assert.True(security.HasActionRight(12345, null));
        Assert.False(security.HasActionRight(12346, null));
        // After 12346 is inserted, InvalidateRights makes the next check fetch the rights again,
        // and they now include it.
        server.Execute("EvvovioTabellen", "INSERT INTO SecRechteEntries (ACRID, SB, Zulassen, Verweigern) VALUES (12346, 'AB', 1, 0)");
        security.InvalidateRights();
        Assert.True(security.HasActionRight(12346, null));
    }

    internal sealed class TypeResolver : ITypeResolver, IOrganizationalUnitResolver
    {
        /// <summary>
        /// Maps a short name such as Akt to Evvovio.BusinessModel.Akt in the business model
        /// assembly; Assembly.GetType returns null for unknown names.
        /// </summary>
        public Type ResolveType(string typeName) => typeof(IAkt).Assembly.GetType("Evvovio.BusinessModel." + typeName);

        public Type ResolveType(object item) => item.GetType();

        /// <summary>
        /// No item has an organizational unit here.
        /// </summary>
        public object GetOrganizationalUnitId(object item) => null;
    }
}

[Collection("server")]
public class SecurityOffTests
{
    private readonly ServerProcess server;

    public SecurityOffTests(ServerProcess server) => this.server = server;

    [Fact]
    public async Task SecurityClientService_WithSecurityOff_GetsNoRights_AndAllowsEverything()
    {
        using var client = await server.UserClient("AB");
        var resolver = new RightsTests.TypeResolver();
        var security = new SecurityClientService(new HttpClientRightsProvider(client, typeof(Guid)), resolver, resolver);

        // With security off the service reports it as disabled and still grants the action right.
        Assert.True(security.HasActionRight(12345, null));
        Assert.False(security.IsSecurityEnabled);
    }
}
