/*
 * Defines a small entity model for the data tests: interfaces carrying the metadata attributes, EF
 * Core classes that implement them, a context, and a factory over SQLite. The constructor of
 * TestFactory pairs each class with the interface named "I" plus the class name. It registers that
 * pair with both the interface mapper and the expression redirector. It then opens a private
 * in-memory SQLite connection and creates the schema through TestContext. Tests work with
 * interface types through IDataContext, while TestContext configures the relationships on the
 * classes. TestDispatcher lets tests raise data-change events directly.
 */
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.TypeMapping;
using Evvovio.Metadata.Attributes;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Evvovio.Data.Tests;

// A small model of the tests' own, shaped like the business model: entity interfaces carrying
// the metadata attributes, classes that EF Core stores, a context and a factory over SQLite.
[TypeMetadata("Kunde"), Entity]
public interface IKunde
{
    int Id { get; }

    [MemberMetadata("Name")]
    string Name { get; set; }

    [MemberMetadata("Kontakte", IsOwner = true)]
    ICollection<IKontakt> Kontakte { get; }
}

[TypeMetadata("Kontakt"), Entity]
public interface IKontakt
{
    int Id { get; }

    [Owner, MemberMetadata("Kunde")]
    IKunde Kunde { get; set; }

    int? KundeId { get; set; }

    string Wert { get; set; }
}

[TypeMetadata("Auftrag"), Entity]
public interface IAuftrag
{
    int Id { get; }

    [MemberMetadata("Kunde")]
    IKunde Kunde { get; set; }

    int? KundeId { get; set; }

    [MemberMetadata("Kundenname"), References(typeof(IKunde), nameof(IKunde.Name))]
    string Kundenname { get; set; }
}

[TypeMetadata("Sachbearbeiter"), Entity]
public interface ISachbearbeiter
{
    int Id { get; }

    string Kürzel { get; set; }
}

public class Kunde : IKunde
{
    public int Id { get; set; }

    public string Name { get; set; }

    public List<Kontakt> Kontakte { get; set; } = new();

    /// <summary>
    /// Each read builds a new adapter over the same Kontakte list, exposing the List&lt;Kontakt&gt;
    /// as a collection of IKontakt.
    /// </summary>
    ICollection<IKontakt> IKunde.Kontakte => new AdapterCollection<IKontakt, Kontakt>(this.Kontakte);
}

public class Kontakt : IKontakt
{
    public int Id { get; set; }

    public Kunde Kunde { get; set; }

    public int? KundeId { get; set; }

    public string Wert { get; set; }

    /// <summary>
    /// The interface setter casts to Kunde, so assigning another IKunde implementation throws
    /// InvalidCastException; null passes through the cast.
    /// </summary>
    IKunde IKontakt.Kunde { get => this.Kunde; set => this.Kunde = (Kunde)value; }
}

public class Auftrag : IAuftrag
{
    public int Id { get; set; }

    public Kunde Kunde { get; set; }

    public int? KundeId { get; set; }

    public string Kundenname { get; set; }

    /// <summary>
    /// Same cast as in Kontakt: only Kunde instances, or null, can be assigned through IAuftrag.
    /// </summary>
    IKunde IAuftrag.Kunde { get => this.Kunde; set => this.Kunde = (Kunde)value; }
}

public class Sachbearbeiter : ISachbearbeiter
{
    public int Id { get; set; }

    public string Kürzel { get; set; }
}

public class TestContext : Evvovio.Data.EntityFrameworkCore.DbContext
{
    public TestContext(ITypeMapping typeMapping, ExpressionRedirector expressionRedirector, DbContextOptions options)
        : base(typeMapping, expressionRedirector, options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // One customer, many contacts, joined by the nullable KundeId, so a contact may also exist
        // without a customer.
        modelBuilder.Entity<Kunde>().HasMany(x => x.Kontakte).WithOne(x => x.Kunde).HasForeignKey(x => x.KundeId);
        // Auftrag is only registered; its Kunde navigation and KundeId are left to EF Core
        // conventions.
        modelBuilder.Entity<Auftrag>();
        // The alternate key makes Kürzel unique and required, so saving two Sachbearbeiter with
        // the same Kürzel fails.
        modelBuilder.Entity<Sachbearbeiter>().HasAlternateKey(x => x.Kürzel);
    }
}

/// <summary>
/// A factory over its own SQLite in-memory database, mapping the given interfaces.
/// </summary>
public sealed class TestFactory : DbContextFactory, IDisposable
{
    /// <summary>
    /// Used when the constructor gets no classes; TestContext puts all four classes into the EF
    /// model whichever subset is mapped.
    /// </summary>
    public static readonly Type[] AllTypes = { typeof(Kunde), typeof(Kontakt), typeof(Auftrag), typeof(Sachbearbeiter) };

    /// <summary>
    /// An SQLite in-memory database exists only while a connection to it is open, so all contexts
    /// share this one and Dispose discards the data.
    /// </summary>
    private readonly SqliteConnection connection = new("DataSource=:memory:");

    public TestFactory(params Type[] classes)
    {
        foreach (var type in classes.Length == 0 ? AllTypes : classes)
        {
            // Relies on the naming pattern Kunde to IKunde; a class without such an interface
            // yields null here.
            var itf = type.GetInterface("I" + type.Name);
            this.InterfaceClassMapper.RegisterMapping(itf, type);
            this.ExpressionRedirector.RegisterTypeMapping(itf, type);
        }

        this.ExpressionRedirector.MapDataQueryableExtensionsToEntityFrameworkCore();
        this.ExpressionRedirector.MapDbFunctionsToEntityFrameworkCore();
        // Opened before the options are built and kept open, so the tables created below survive
        // from one context to the next.
        this.connection.Open();
        this.ContextOptions = new DbContextOptionsBuilder().UseSqlite(this.connection).Options;
        // A throwaway context creates the tables once; later contexts see them through the shared
        // connection.
        using var context = this.CreateContext();
        context.Database.EnsureCreated();
    }

    public void Dispose() => this.connection.Dispose();

    protected override Evvovio.Data.EntityFrameworkCore.DbContext CreateContextInternal() =>
        new TestContext(this.TypeMapping, this.ExpressionRedirector, this.ContextOptions);

    /// <summary>
    /// Stores a customer with the given contacts and returns its id.
    /// </summary>
    public int AddKunde(string name, params string[] kontakte)
    {
        using IDataContext context = this.CreateContext();
        var kunde = context.Create<IKunde>();
        kunde.Name = name;
        foreach (var wert in kontakte)
        {
            var kontakt = context.Create<IKontakt>();
            kontakt.Wert = wert;
            // The contact is linked only through its Kunde reference and is not added to
            // kunde.Kontakte; the relationship configured in TestContext joins them when saved.
            kontakt.Kunde = kunde;
        }

        context.SaveChanges();
        // Read after SaveChanges, because the integer key is assigned by the database on insert.
        return kunde.Id;
    }
}

/// <summary>
/// A dispatcher the tests raise events on.
/// </summary>
public class TestDispatcher : DataDispatcherBase
{
    /// <summary>
    /// Exposes the protected OnDataChanged so a test can raise a change for any id, type and event
    /// without touching a database.
    /// </summary>
    public void Raise(object id, Type type, DataEvent dataEvent) => this.OnDataChanged(new DataDispatcherEventArgs(id, type, dataEvent));
}
