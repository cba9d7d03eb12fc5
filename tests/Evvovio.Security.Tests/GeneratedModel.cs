/*
 * Generates the business-model entity assembly at test time and wires its Daten, Tabellen and Mail
 * contexts to separate in-memory SQLite databases. The constructor configures the generator with
 * three EF Core context generators, a multi-context over IEvvovioContext and several aspects, then
 * loads the result. It builds one factory per context name and merges them behind a single
 * MultiDataContextFactory and one merged type mapping. The single Instance means generation and
 * schema creation happen once per test process.
 */
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.CodeGeneration.Aspects;
using Evvovio.CodeGeneration.EntityFrameworkCore;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.TypeMapping;
using Evvovio.PlugIns;
using Evvovio.PlugIns.Requirements;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

namespace Evvovio.Security.Tests;

/// <summary>
/// The entity assembly of the business model as the server generates it, with its three contexts on
/// SQLite databases in memory.
/// </summary>
public sealed class GeneratedModel : ContextBuilder
{
    public static readonly GeneratedModel Instance = new();

    private GeneratedModel()
        : base(new PlugInService(ProcessType.Server))
    {
        // A new cache folder per instance keeps the generated files of different runs apart.
        var generator = new EntityGenerator("SeldaRen.BusinessModel", CreateModelDescription())
        {
            CacheDirectory = Path.Combine(Path.GetTempPath(), "Evvovio.Security.Tests", Guid.NewGuid().ToString("N"))
        };
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("DatenContext", typeof(IDatenContext)));
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("TabellenContext", typeof(ITabellenContext)));
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("MailContext", typeof(IMailContext)));
        generator.CodeProviders.Add(new MultiDataContextGenerator(typeof(IEvvovioContext)));
        generator.CodeProviders.Add(new GlobalDictionaryGenerator());
        generator.Aspects.Add(new EntityFrameworkCoreAttributesAspect());
        generator.Aspects.Add(new EntityFrameworkCoreLazyLoadingAspect());
        generator.Aspects.Add(new IdBasedEqualsAndHashCodeAspect());
        var assembly = generator.GenerateAndLoadAssembly();

        // Factories are looked up by name in the generated assembly, so these names must match the
        // context names given to the generators above.
        var factories = new[] { "Daten", "Tabellen", "Mail" }.Select(name => CreateFactory(assembly, name)).ToArray();
        ContextFactory = new MultiDataContextFactory<IEvvovioContext>(assembly.GetType("SeldaRen.BusinessModel.EvvovioContext"), factories);
        TypeMapping = InterfaceClassMapper.Merge(factories.Select(x => (InterfaceClassMapper)x.TypeMapping).ToArray());
    }

    public IDataContextFactory<IEvvovioContext> ContextFactory { get; }

    public ITypeMapping TypeMapping { get; }

    /// <summary>
    /// Throws, so callers go through ContextFactory and TypeMapping instead.
    /// </summary>
    public override DataContexts DataContexts => throw new NotSupportedException();

    private static DbContextFactory CreateFactory(System.Reflection.Assembly assembly, string name)
    {
        // The connection stays open for the life of the process, because an SQLite in-memory
        // database exists only while a connection to it is open; every context of this factory
        // uses it.
        var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var factory = CreateInstanceByName<DbContextFactory>(assembly, $"SeldaRen.BusinessModel.{name}ContextFactory");
        factory.ContextOptions = new DbContextOptionsBuilder().UseSqlite(connection).Options;
        // Redirection is set up before the first context is created; that context then creates the
        // schema.
        factory.ExpressionRedirector.MapDataQueryableExtensionsToEntityFrameworkCore();
        factory.ExpressionRedirector.MapDbFunctionsToEntityFrameworkCore();
        using var context = (DbContext)factory.CreateContext();
        context.Database.EnsureCreated();
        return factory;
    }
}
