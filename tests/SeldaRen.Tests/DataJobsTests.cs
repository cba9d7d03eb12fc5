/*
 * Drives the CRUD plug-in of a running server through the generated remote data context, a SignalR
 * hub connection and plain HTTP GETs, then checks the effects by reading the server's SQLite files
 * directly. NewAkt creates a case file with a new client person under random short codes, so tests
 * sharing the "server" fixture do not clash on them. Rows runs any SQL with a $id parameter
 * against a chosen database file. A second class starts a server without the plug-in and checks
 * which routes stay reachable.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Channels;
using Evvovio.BusinessModel;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.Sqlite;
using RemoteClientExample;

namespace SeldaRen.Tests;

/// <summary>
/// The data jobs of the CRUD plug-in as a caller runs them against the started server: the generated
/// remote context over crud/query and crud/commit, the SignalR change notifications and the reference check.
/// </summary>
[Collection("server")]
public class DataJobsTests : IAsyncLifetime
{
    private readonly ServerProcess server;
    /// <summary>
    /// Set in InitializeAsync, because the user client is obtained asynchronously.
    /// </summary>
    private HttpClient http;
    private IDataContextFactory<IDatenContext> factory;

    public DataJobsTests(ServerProcess server) => this.server = server;

    public async Task InitializeAsync()
    {
        http = await server.UserClient("AB");
        // Written into the server folder before each test, listing the features HistorieAkt and
        // AktLeistungId with a date.
        File.WriteAllText(Path.Combine(server.Folder, "Features.xml"), """<Features><Feature Kürzel="HistorieAkt" Datum="01.01.2026"/><Feature Kürzel="AktLeistungId" Datum="01.01.2026"/></Features>""");
        factory = new RemoteContextBuilder(http).DataContexts.DatenContextFactory;
    }

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task Akt_IsInsertedQueriedWithIncludeUpdatedWithModificationInfoAndHistoryAndDeleted()
    {
        var (aktId, _) = await NewAkt();

        using (var context = factory.CreateContext())
        {
            // Include, a two-part Where and OrderBy all go through the remote context; Single
            // fails unless exactly one file matches.
            var akt = context.Akten.Include(x => x.Klient1).Where(x => x.Id == aktId && x.Causa == "alt").OrderBy(x => x.AKurz).Single();
            Assert.Equal("Müller", akt.Klient1.Name1);
            Assert.Equal("AB", akt.BearbeitungsInfo.ErstelltVon);
            akt.Causa = "neu";
            await context.SaveChangesAsync();
        }

        using (var context = factory.CreateContext())
        {
            var akt = context.Akten.Single(x => x.Id == aktId);
            // The server fills BearbeitetVon on update as it fills ErstelltVon on insert.
            Assert.Equal(("neu", "AB"), (akt.Causa, akt.BearbeitungsInfo.BearbeitetVon));
            context.Delete(akt);
            await context.SaveChangesAsync();
            // After the delete, a query in the same context no longer finds the id.
            Assert.Empty(context.Akten.Where(x => x.Id == aktId).ToList());
        }

        // The three saves (insert, update, delete) leave three history rows for the file, each by
        // AB, read in Id order.
        Assert.Equal(new[] { "2/AB", "1/AB", "8/AB" }, Rows("SELECT Reason || '/' || Sachbearbeiter FROM History WHERE ItemId = $id ORDER BY Id", aktId));
    }

    [Fact]
    public async Task Leistungen_AreNumberedPerAkt_AndFillTheLegacySachbearbeiterColumns()
    {
        var (aktId, _) = await NewAkt();
        // The last save creates two services of the file at once.
        foreach (var kurzen in new[] { new[] { "TB" }, new[] { "BR" }, new[] { "KO", "ZE" } })
        {
            // Each outer pass uses its own context and save, so the four services arrive in three
            // commits, the last with two of them.
            using var context = factory.CreateContext();
            foreach (var kurz in kurzen)
            {
                var leistung = context.Create<ILeistung>();
                (leistung.AktId, leistung.LeistungKurz) = (aktId, kurz);
                // Every service gets one Sachbearbeiter entry, at index 1, for AB.
                var sachbearbeiter = context.Create<ILeistungSachbearbeiter>();
                (sachbearbeiter.Index, sachbearbeiter.Sachbearbeiter) = (1, "AB");
                leistung.Sachbearbeiter.Add(sachbearbeiter);
            }

            await context.SaveChangesAsync();
        }

        // Numbers run per file across saves: 1 and 2 from the first two saves, 3 and 4 within the
        // last; the SB column holds AB from the collection.
        Assert.Equal(new[] { "1/TB/AB", "2/BR/AB", "3/KO/AB", "4/ZE/AB" }, Rows("SELECT AktLeistungID || '/' || LeistungKurz || '/' || SB FROM Leistung WHERE ANr = $id ORDER BY Id", aktId));
    }

    [Fact]
    public async Task Commit_AndLegacyRow_AreSentAsDataDispatchToSignalRClients()
    {
        // Taken before anything is created, so the DataDispatcher query below covers this test's
        // messages.
        var since = DateTime.UtcNow;
        // The unbounded channel buffers every hub message, and Received drains it.
        var messages = Channel.CreateUnbounded<JsonElement>();
        // The hub url is relative to the server's base address; the user client's bearer header
        // authorises the connection.
        await using var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(server.Client.BaseAddress, "datadispatcherhub"), o => o.Headers["Authorization"] = http.DefaultRequestHeaders.Authorization.ToString())
            .Build();
        hub.On<JsonElement>("DataDispatch", m => messages.Writer.TryWrite(m));
        await hub.StartAsync();
        // Reads messages until one lists an IPerson with the given id under the given property,
        // skipping all others; after 30 seconds ReadAsync throws OperationCanceledException.
        async Task<JsonElement> Received(string items, int id)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            while (true)
            {
                var m = await messages.Reader.ReadAsync(timeout.Token);
                if (m.GetProperty(items).EnumerateArray().Any(x => x.GetProperty("type").GetString() == "IPerson" && x.GetProperty("id").GetInt32() == id))
                {
                    return m;
                }
            }
        }

        // The hub is started before the person is created, so its notification is buffered rather
        // than missed.
        var (_, personId) = await NewAkt();

        var message = await Received("createdItems", personId);
        // The server also keeps messages and returns those since the timestamp, which must include
        // the one received.
        var kept = await http.GetFromJsonAsync<JsonElement>($"crud/DataDispatcher?timestamp={since:O}");
        Assert.Contains(kept.EnumerateArray(), x => x.GetProperty("messageId").GetGuid() == message.GetProperty("messageId").GetGuid());
        // The DataDispatch table in EvvovioMail.db holds one row for the new person, with Reason
        // 2.
        Assert.Equal(new[] { "2" }, Rows("SELECT Reason FROM DataDispatch WHERE ItemZähler = $id AND ItemType = 'IPerson'", personId, "EvvovioMail.db"));

        // A row as the legacy program writes it (no ItemType, no sender) is forwarded to the clients.
        Rows("INSERT INTO DataDispatch (ItemZähler, Reason, ItemArt) VALUES ($id, 1, 16384)", -personId, "EvvovioMail.db");
        // The legacy row has no ItemType, yet it must arrive under modifiedItems typed as IPerson
        // with that id.
        await Received("modifiedItems", -personId);
    }

    [Fact]
    public async Task ReferenceCheck_TellsWhetherAPersonIsInUseAndWhere()
    {
        var (aktId, klientId) = await NewAkt();
        int unusedId;
        using (var context = factory.CreateContext())
        {
            var person = context.Create<IPerson>();
            (person.NKurz, person.Name1) = ("N" + Guid.NewGuid().ToString("N")[..8], "Meier");
            await context.SaveChangesAsync();
            // The id is known only after the save; nothing refers to this person.
            unusedId = person.Id;
        }

        // The new file's client is in use; the separately created person is not.
        Assert.True(await http.GetFromJsonAsync<bool>($"crud/ReferenceCheck/IsInUse?type=IPerson&id={klientId}"));
        Assert.False(await http.GetFromJsonAsync<bool>($"crud/ReferenceCheck/IsInUse?type=IPerson&id={unusedId}"));
        var usages = await http.GetStringAsync($"crud/ReferenceCheck/FindUsages?type=IPerson&id={klientId}");
        // FindUsages is checked as raw JSON text, with the file's id written as a string.
        Assert.Contains($"\"TypeName\":\"IAkt\",\"Id\":\"{aktId}\"", usages);
    }

    private async Task<(int AktId, int PersonId)> NewAkt()
    {
        using var context = factory.CreateContext();
        // The client person is created in the same context, so one save inserts it together with
        // the file.
        var akt = context.Create<IAkt>();
        (akt.AKurz, akt.Causa, akt.Klient1) = ("A" + Guid.NewGuid().ToString("N")[..8], "alt", context.Create<IPerson>());
        (akt.Klient1.NKurz, akt.Klient1.Name1) = ("K" + Guid.NewGuid().ToString("N")[..8], "Müller");
        await context.SaveChangesAsync();
        // Both ids are read after the save.
        return (akt.Id, akt.Klient1.Id);
    }

    /// <summary>
    /// Also runs INSERT statements: their reader yields no rows, so the empty result is ignored
    /// there.
    /// </summary>
    private string[] Rows(string sql, int id, string database = "EvvovioDaten.db")
    {
        using var connection = new SqliteConnection($"Data Source={Path.Combine(server.Folder, "databases", database)}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$id", id);
        using var reader = command.ExecuteReader();
        var result = new List<string>();
        while (reader.Read())
        {
            // GetValue(0).ToString() turns integer columns such as Reason into text for
            // comparison.
            result.Add(reader.GetValue(0).ToString());
        }

        return result.ToArray();
    }
}

/// <summary>
/// The server, started without the CRUD plug-in.
/// </summary>
public class ServerWithoutPlugInProcess : ServerProcess
{
    /// <summary>
    /// Used as this class's own fixture instead of the shared "server" collection.
    /// </summary>
    protected override bool IsCrudPlugInLoaded => false;
}

public class CrudPlugInTests : IClassFixture<ServerWithoutPlugInProcess>
{
    private readonly ServerProcess server;

    public CrudPlugInTests(ServerWithoutPlugInProcess server) => this.server = server;

    [Fact]
    public async Task WithoutTheCrudPlugIn_TheCrudControllersAreNotReachable_TheReferenceCheckIs()
    {
        var http = await server.UserClient("AB");

        // LazyLoad and DataDispatcher answer 404, while ReferenceCheck still answers and reports a
        // Sachbearbeiter as not in use.
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("crud/query/LazyLoad?ownerType=IAkt&path=Klient1&ownerId=1&id=1")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync($"crud/DataDispatcher?timestamp={DateTime.UtcNow:O}")).StatusCode);
        Assert.False(await http.GetFromJsonAsync<bool>("crud/ReferenceCheck/IsInUse?type=ISachbearbeiter&id=1"));
    }
}
