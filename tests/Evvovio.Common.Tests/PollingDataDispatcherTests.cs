/*
 * Tests PollingDataDispatcher against a dispatch table in a private SQLite in-memory database.
 * DispatchFactory maps IDataDispatchEntry to the local entity class and creates the schema. The
 * tests insert entries before and after Start and wait for DataChanged. One test checks which
 * entries are raised and how reason and item art are translated; the other checks that polling
 * continues after a handler throws.
 */
using Evvovio.BusinessModel;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.TypeMapping;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Evvovio.Common.Tests;

public class DataDispatchEntry : IDataDispatchEntry
{
    public int Id { get; set; }

    public int? ParentId { get; set; }

    public int? ItemId { get; set; }

    public string ItemType { get; set; }

    public DateTime? Timestamp { get; set; }

    public DataDispatcherReason? Reason { get; set; }

    public DataDispatcherItemArt? ItemArt { get; set; }

    public Guid? SenderId { get; set; }
}

/// <summary>
/// Only DataDispatchEntry is in the model, so EnsureCreated builds just the dispatch table.
/// </summary>
public class DispatchContext : Evvovio.Data.EntityFrameworkCore.DbContext
{
    public DispatchContext(ITypeMapping typeMapping, ExpressionRedirector expressionRedirector, DbContextOptions options)
        : base(typeMapping, expressionRedirector, options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.Entity<DataDispatchEntry>();
}

/// <summary>
/// The dispatch table in its own SQLite in-memory database.
/// </summary>
public sealed class DispatchFactory : DbContextFactory, IDisposable
{
    /// <summary>
    /// An SQLite in-memory database exists only while its connection is open. This one connection
    /// is opened in the constructor, shared by every context and closed in Dispose.
    /// </summary>
    private readonly SqliteConnection connection = new("DataSource=:memory:");

    public DispatchFactory()
    {
        // Mappings and ContextOptions must be set before the first CreateContext, which is made
        // here only to create the schema.
        this.InterfaceClassMapper.RegisterMapping(typeof(IDataDispatchEntry), typeof(DataDispatchEntry));
        this.ExpressionRedirector.RegisterTypeMapping(typeof(IDataDispatchEntry), typeof(DataDispatchEntry));
        this.ExpressionRedirector.MapDataQueryableExtensionsToEntityFrameworkCore();
        this.connection.Open();
        this.ContextOptions = new DbContextOptionsBuilder().UseSqlite(this.connection).Options;
        using var context = this.CreateContext();
        context.Database.EnsureCreated();
    }

    public void Dispose() => this.connection.Dispose();

    /// <summary>
    /// Each call saves in its own short-lived context, so the dispatcher's contexts see the rows
    /// only through the database.
    /// </summary>
    public void Add(params DataDispatchEntry[] entries)
    {
        using var context = this.CreateInternal();
        context.AddRange(entries);
        context.SaveChanges();
    }

    private DispatchContext CreateInternal() => new(this.TypeMapping, this.ExpressionRedirector, this.ContextOptions);

    protected override Evvovio.Data.EntityFrameworkCore.DbContext CreateContextInternal() => this.CreateInternal();
}

public class PollingDataDispatcherTests
{
    private static DataDispatchEntry Entry(int itemId, DataDispatcherReason reason, DataDispatcherItemArt art, string itemType = null) =>
        new() { ItemId = itemId, Reason = reason, ItemArt = art, ItemType = itemType };

    [Fact]
    public async Task RaisesTheChangesWrittenAfterTheStart()
    {
        using var factory = new DispatchFactory();
        // Written before Start, and not among the expected events below.
        factory.Add(Entry(1, DataDispatcherReason.New, DataDispatcherItemArt.Akt));
        using var tasks = new RecurringTaskService();
        using var dispatcher = new PollingDataDispatcher(factory, factory.TypeMapping, tasks) { PollingInterval = TimeSpan.FromMilliseconds(50) };
        var events = new List<DataDispatcherEventArgs>();
        var done = new TaskCompletionSource();
        dispatcher.DataChanged += (_, e) =>
        {
            events.Add(e);
            // The wait ends at the third event, the number of tuples in the expected list.
            if (events.Count == 3)
            {
                done.TrySetResult();
            }
        };

        dispatcher.Start();
        // Expected translations: 2 (New, ZahlungSchuldner) becomes IZahlung created, 3 (Change,
        // Akt) becomes IAkt modified, and 6 (Delete, Person) becomes IPerson deleted. Entry 4 with
        // BeforeSave and entry 5 with an ItemType are expected not to be raised.
        factory.Add(
            Entry(2, DataDispatcherReason.New, DataDispatcherItemArt.ZahlungSchuldner),
            Entry(3, DataDispatcherReason.Change, DataDispatcherItemArt.Akt),
            Entry(4, DataDispatcherReason.BeforeSave, DataDispatcherItemArt.Person),
            Entry(5, DataDispatcherReason.New, DataDispatcherItemArt.Akt, nameof(IAkt)),
            Entry(6, DataDispatcherReason.Delete, DataDispatcherItemArt.Person));
        // Throws TimeoutException if fewer than three events arrive within ten seconds.
        await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(
            new[] { ((object)2, typeof(IZahlung), DataEvent.ItemCreated), (3, typeof(IAkt), DataEvent.ItemModified), (6, typeof(IPerson), DataEvent.ItemDeleted) },
            events.Select(x => (x.ItemId, x.ItemType, x.DataEvent)));
    }

    [Fact]
    public async Task PollingGoesOnAfterAHandlerFailed()
    {
        using var factory = new DispatchFactory();
        using var tasks = new RecurringTaskService();
        using var dispatcher = new PollingDataDispatcher(factory, factory.TypeMapping, tasks) { PollingInterval = TimeSpan.FromMilliseconds(50) };
        var failed = new TaskCompletionSource();
        var raised = new TaskCompletionSource<object>();
        dispatcher.DataChanged += (_, e) =>
        {
            // TrySetResult succeeds only the first time, so only the first event's handler throws,
            // and later events reach raised.
            if (failed.TrySetResult())
            {
                throw new InvalidOperationException("Handler fehlgeschlagen");
            }

            raised.TrySetResult(e.ItemId);
        };

        dispatcher.Start();
        factory.Add(Entry(1, DataDispatcherReason.New, DataDispatcherItemArt.Akt));
        await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Added only after the failing handler ran, so a later poll must still deliver it for the
        // id 2 to arrive.
        factory.Add(Entry(2, DataDispatcherReason.New, DataDispatcherItemArt.Akt));

        Assert.Equal(2, await raised.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
