/*
 * Each test builds its own TestFactory and seeds rows with AddKunde, which returns the new id. It
 * then opens separate contexts from the factory to write data and read it back. The tests check
 * the components built on top of factories: routing between several factories, forwarding of
 * Saved, the mapping onto EF Core queries, an EntityCache driven by events from a TestDispatcher,
 * ReferenceCheck with a MetadataService, owner-aware save event arguments, and save events sent to
 * an event bus.
 */
using Evvovio.Core.EventBus;
using Evvovio.Data.EventBus;
using Evvovio.Data.Extensions;
using Evvovio.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Data.Tests;

public class DataTests
{
    [Fact]
    public void MultiDataContext_RoutesATypeToTheFirstFactoryThatSupportsIt()
    {
        // The kunden factory is given only Kunde and Kontakt, while alle is given no list. The
        // test expects alle to take every type.
        using var kunden = new TestFactory(typeof(Kunde), typeof(Kontakt));
        using var alle = new TestFactory();
        // The order of the factories decides the route. IKunde goes to kunden even though alle
        // could take it too, and only IAuftrag falls through to alle.
        using (var context = new MultiDataContext(kunden, alle))
        {
            context.Create<IKunde>().Name = "A";
            context.Create<IAuftrag>().Kundenname = "A";
            context.SaveChanges();
        }

        using IDataContext kundenContext = kunden.CreateContext(), alleContext = alle.CreateContext();
        Assert.Single(kundenContext.Query<IKunde>());
        Assert.Empty(alleContext.Query<IKunde>());
        Assert.Single(alleContext.Query<IAuftrag>());
        // A multi context holding only kunden has no factory for IAuftrag, so a query on it throws
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new MultiDataContext(kunden).Query<IAuftrag>());
    }

    [Fact]
    public void MultiDataContextFactory_ForwardsTheSavesOfItsFactories()
    {
        using var factory = new TestFactory();
        var multi = new MultiDataContextFactory<MultiDataContext>(factory);
        var saved = 0;
        // The handler counts how often the multi factory raises Saved.
        multi.Saved += (_, _) => saved++;

        using (var context = multi.CreateContext())
        {
            context.Create<IAuftrag>().Kundenname = "A";
            context.SaveChanges();
        }

        // One SaveChanges on the inner factory's context must raise Saved on the multi factory
        // exactly once.
        Assert.Equal(1, saved);
    }

    [Fact]
    public async Task Query_MapsIncludeFromSqlRawAndTheAsyncMethodsOntoEfCore()
    {
        using var factory = new TestFactory();
        // Kunde A gets two Kontakte ("a1" and "a2"), and B gets none.
        factory.AddKunde("A", "a1", "a2");
        factory.AddKunde("B");
        using IDataContext context = factory.CreateContext();
        // With tracking and lazy loading off, Kontakte is loaded only when Include asks for it.
        // That is why the same query without Include gives an empty list.
        context.DisableTrackingAndLazyLoading();

        Assert.Equal(2, context.Query<IKunde>().Include(nameof(IKunde.Kontakte)).Single(x => x.Name == "A").Kontakte.Count);
        Assert.Empty(context.Query<IKunde>().Single(x => x.Name == "A").Kontakte);
        // {0} is filled from the following argument as a parameter, so only Kunde B is selected.
        var b = context.Query<IKunde>().FromSqlRaw("SELECT * FROM Kunde WHERE Name = {0}", "B");
        Assert.Equal("B", Assert.Single(await b.ToListAsync()).Name);
        Assert.Equal("B", (await context.Query<IKunde>().Where(x => x.Name != "A").FirstOrDefaultAsync()).Name);
    }

    [Fact]
    public async Task EntityCache_IsFilledAndRefreshedByDispatcherEvents()
    {
        using var factory = new TestFactory();
        var id = factory.AddKunde("A", "a1");
        var dispatcher = new TestDispatcher();
        using var cache = new EntityCache(factory, dispatcher, factory.TypeMapping);
        // LoadImmediately fills the cache at registration, so the next line sees Kunde A with its
        // Kontakt without any event.
        cache.CacheType(typeof(IKunde), LoadBehavior.LoadImmediately);
        Assert.Equal("a1", Assert.Single(cache.GetCachedEntities<IKunde>()).Kontakte.Single().Wert);

        // The name is changed through a separate context, so the cache still holds "A" until an
        // event arrives.
        using (IDataContext context = factory.CreateContext())
        {
            context.FindById<IKunde>(id).Name = "B";
            context.SaveChanges();
        }

        // C is stored without the cache noticing; only the Created event below brings it in.
        var neu = factory.AddKunde("C");
        dispatcher.Raise(id, typeof(Kunde), DataEvent.ItemModified);
        dispatcher.Raise(neu, typeof(Kunde), DataEvent.Created);
        // The dispatcher events are handled in a queue, and the assertions must wait for it to
        // drain.
        await cache.WaitForDispatcherQueueAsync();
        Assert.Equal(new[] { "B", "C" }, cache.GetCachedEntities<IKunde>().Select(x => x.Name).Order());

        // The row itself is never deleted in the database; the ItemDeleted event alone removes it
        // from the cache, which leaves only C.
        dispatcher.Raise(id, typeof(Kunde), DataEvent.ItemDeleted);
        await cache.WaitForDispatcherQueueAsync();
        Assert.Equal("C", Assert.Single(cache.GetCachedEntities<IKunde>()).Name);
    }

    [Fact]
    public async Task ReferenceCheck_FindsAUsageAndTheUnusedRows()
    {
        using var factory = new TestFactory();
        // Three Kunden: "used" is referenced by key from an Auftrag, "named" only through the
        // Auftrag's Kundenname text, and "unused" by nothing.
        var used = factory.AddKunde("A");
        var unused = factory.AddKunde("B");
        var named = factory.AddKunde("C");
        using (IDataContext context = factory.CreateContext())
        {
            context.Create<IAuftrag>().Kunde = context.FindById<IKunde>(used);
            context.Create<IAuftrag>().Kundenname = "C";
            context.SaveChanges();
        }

        // ReferenceCheck learns the four model types from the MetadataService that
        // CreateMetadataService fills.
        var check = new ReferenceCheck(factory, CreateMetadataService());

        Assert.Equal(used, ((IAuftrag)Assert.Single(await check.FindUsagesAsync(typeof(IKunde), used))).KundeId);
        // Only B comes back as unused, so the Kundenname match on C also counts as a usage.
        Assert.Equal(unused, Assert.Single(await check.FindUnusedAsync<IKunde>()).Id);
        // IsInUseAsnyc is also true for C, which is referenced only by name.
        Assert.True(await check.IsInUseAsnyc(typeof(IKunde), named));
    }

    [Fact]
    public void SaveEventArgs_CountsTheOwnerOfAChangedOwnedEntityAsModified()
    {
        using var factory = new TestFactory();
        var id = factory.AddKunde("A", "a1");
        using IDataContext context = factory.CreateContext();
        // A holds exactly one Kontakt, so Single finds it. It is changed, and a second Kontakt is
        // only created.
        var kontakt = context.Query<IKontakt>().Single();
        kontakt.Wert = "a2";
        context.Create<IKontakt>().Wert = "neu";
        List<object> logicalModified = null;
        // The handler copies the list while Saving is raised, before SaveChanges finishes.
        context.Saving += (_, e) => logicalModified = e.LogicalModifiedObjects.ToList();

        context.SaveChanges();

        // The two entries are the changed Kontakt and its owning Kunde. The newly created Kontakt
        // is not among them.
        Assert.Equal(2, logicalModified.Count);
        Assert.Contains(kontakt, logicalModified);
        Assert.Contains(logicalModified, x => x is IKunde kunde && kunde.Id == id);
    }

    [Fact]
    public void UseSaveEvents_SendsTheSavesToTheEventBus()
    {
        using var factory = new TestFactory();
        var bus = new EventBusService();
        // UseSaveEvents is called on a provider that holds the bus and the factory, so saves made
        // by that factory are published on the bus.
        new ServiceCollection().AddSingleton<IEventBusService>(bus).AddSingleton<IDataContextFactory>(factory)
            .BuildServiceProvider().UseSaveEvents();
        var sent = new List<string>();
        bus.EventRaised += (_, e) =>
        {
            sent.Add(e.Value.GetType().Name);
            if (e.Value is BeforeSaveEvent beforeSave)
            {
                // Setting Cancel on the BeforeSaveEvent stops the save when the created Kunde is
                // named "X".
                beforeSave.Cancel = beforeSave.CreatedObjects.OfType<IKunde>().Any(x => x.Name == "X");
            }
        };

        factory.AddKunde("A");
        factory.AddKunde("X");

        // A produces a Before and an After event. X produces only a Before event, because its save
        // was cancelled.
        Assert.Equal(new[] { nameof(BeforeSaveEvent), nameof(AfterSaveEvent), nameof(BeforeSaveEvent) }, sent);
        using IDataContext context = factory.CreateContext();
        // Only A reached the database.
        Assert.Equal("A", context.Query<IKunde>().Single().Name);
    }

    [Fact]
    public void Create_AddsAnEntityWithAnAlternateKeyWhenTheContextSaves()
    {
        using var factory = new TestFactory();
        using IDataContext context = factory.CreateContext();
        // The new ISachbearbeiter gets only a Kürzel and no numeric id, yet SaveChanges must store
        // it.
        context.Create<ISachbearbeiter>().Kürzel = "ABC";
        context.SaveChanges();

        Assert.Equal("ABC", context.Query<ISachbearbeiter>().Single().Kürzel);
    }

    /// <summary>
    /// This method registers the four test interfaces. ReferenceCheck uses it above to learn the
    /// types.
    /// </summary>
    internal static MetadataService CreateMetadataService()
    {
        var metadataService = new MetadataService();
        metadataService.AddTypes(new[] { typeof(IKunde), typeof(IKontakt), typeof(IAuftrag), typeof(ISachbearbeiter) });
        return metadataService;
    }
}
