/*
 * Builds the model description with one extra column mapping, then generates, compiles and loads
 * the entity assembly once for the whole test run. The static Instance exposes the assembly, a
 * combined context factory and the generated JSON serializer. Before generating, the constructor
 * tries to load a cached assembly and records whether that failed because a file was absent. It
 * then creates one factory for each of three generated contexts, each on its own SQLite in-memory
 * database, and combines them under the EvvovioContext type.
 */
using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.CodeGeneration.Aspects;
using Evvovio.CodeGeneration.EntityFrameworkCore;
using Evvovio.CodeGeneration.Remote;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.PlugIns;
using Evvovio.PlugIns.Requirements;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using DbContext = Microsoft.EntityFrameworkCore.DbContext;

namespace Evvovio.CodeGeneration.Tests;

/// <summary>
/// The entity assembly as the server builds it (022 ServerContextBuilder): the real model with an external model,
/// generated, compiled, cached and loaded once; the three contexts on SQLite databases in memory.
/// </summary>
public sealed class GeneratedModel : ContextBuilder
{
    /// <summary>
    /// A new Guid gives every test run an empty cache directory.
    /// </summary>
    public static readonly string CacheDirectory = Path.Combine(Path.GetTempPath(), "Evvovio.CodeGeneration.Tests", Guid.NewGuid().ToString("N"));

    public static readonly GeneratedModel Instance = new();

    private GeneratedModel()
        : base(new PlugInService(ProcessType.Server))
    {
        // The external model must be added before CreateModelDescription reads it. It maps
        // Sachbearbeiter1 of the extending interface to the column SB.
        AddExternalModel(x => x.Type<ILeistungErweiterungSonderprogramme>().Property(l => l.Sachbearbeiter1).ToColumn("SB"));
        Model = CreateModelDescription();
        // Record.Exception returns null when the load succeeds, so the flag is true only when the
        // exception is a FileNotFoundException.
        FirstStartFoundNoCache = Xunit.Record.Exception(() => CreateGenerator().LoadCachedAssembly()) is FileNotFoundException;
        Assembly = CreateGenerator().GenerateAndLoadAssembly();
        var factories = new[] { "Daten", "Tabellen", "Mail" }.Select(CreateFactory).ToArray();
        EvvovioContextFactory = new MultiDataContextFactory<IEvvovioContext>(Assembly.GetType("SeldaRen.BusinessModel.EvvovioContext"), factories);
        Serializer = CreateInstanceByName<Evvovio.Data.Remote.Json.IJsonSerializer>(Assembly, "SeldaRen.BusinessModel.GeneratedJsonSerializer");
    }

    public ModelDescription Model { get; }

    public bool FirstStartFoundNoCache { get; }

    public Assembly Assembly { get; }

    public IDataContextFactory<IEvvovioContext> EvvovioContextFactory { get; }

    public Evvovio.Data.Remote.Json.IJsonSerializer Serializer { get; }

    /// <summary>
    /// Reading this throws; the contexts are reached through EvvovioContextFactory instead.
    /// </summary>
    public override DataContexts DataContexts => throw new NotSupportedException();

    public EntityGenerator CreateGenerator()
    {
        // Each call gives the same namespace, model and cache directory, so a later generator can
        // load what an earlier one cached.
        var generator = new EntityGenerator("SeldaRen.BusinessModel", Model) { CacheDirectory = CacheDirectory };
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("DatenContext", typeof(IDatenContext)));
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("TabellenContext", typeof(ITabellenContext)));
        generator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("MailContext", typeof(IMailContext)));
        generator.CodeProviders.Add(new MultiDataContextGenerator(typeof(IEvvovioContext)));
        generator.CodeProviders.Add(new JsonSerializerCodeGenerator());
        generator.CodeProviders.Add(new GlobalDictionaryGenerator());
        generator.Aspects.Add(new EntityFrameworkCoreAttributesAspect());
        generator.Aspects.Add(new EntityFrameworkCoreLazyLoadingAspect());
        generator.Aspects.Add(new IdBasedEqualsAndHashCodeAspect());
        return generator;
    }

    private DbContextFactory CreateFactory(string name)
    {
        // The connection stays open, so the database in memory lives as long as the test run.
        var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        // The generated factory class is found by its name, and the SQLite options must be set
        // before the context below is created.
        var factory = CreateInstanceByName<DbContextFactory>(Assembly, $"SeldaRen.BusinessModel.{name}ContextFactory");
        factory.ContextOptions = new DbContextOptionsBuilder().UseSqlite(connection).Options;
        factory.ExpressionRedirector.MapDataQueryableExtensionsToEntityFrameworkCore();
        factory.ExpressionRedirector.MapDbFunctionsToEntityFrameworkCore();
        // EnsureCreated builds this context's tables, and the context is then disposed while the
        // connection keeps the database.
        using var context = (DbContext)factory.CreateContext();
        context.Database.EnsureCreated();
        return factory;
    }
}
