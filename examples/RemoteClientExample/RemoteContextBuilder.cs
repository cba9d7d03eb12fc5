using System.Reflection;
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.CodeGeneration.Aspects;
using Evvovio.CodeGeneration.Remote;
using Evvovio.Core.Extensions;
using Evvovio.Data;
using Evvovio.Data.Remote;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.PlugIns;
using Evvovio.PlugIns.Requirements;

namespace RemoteClientExample;

/// <summary>
/// The caller's side of 022 ServerContextBuilder: generates the entity classes, one remote context per
/// database and the JSON serializer for the business model, and creates the factories over an HttpClient
/// that carries the server address and the bearer token.
/// </summary>
public sealed class RemoteContextBuilder : ContextBuilder
{
    private readonly Lazy<DataContexts> dataContextsLazy;

    public RemoteContextBuilder(HttpClient httpClient)
        : base(new PlugInService(ProcessType.Client))
    {
        // Nothing is generated until DataContexts is first read. Lazy's default mode runs the
        // generation once, even on concurrent first access.
        dataContextsLazy = new Lazy<DataContexts>(() => CreateRemoteContextFactories(CreateModelDescription(), httpClient));
    }

    public override DataContexts DataContexts => dataContextsLazy.Value;

    private static DataContexts CreateRemoteContextFactories(ModelDescription modelDescription, HttpClient httpClient)
    {
        var entityGenerator = new EntityGenerator("SeldaRen.BusinessModel", modelDescription);
        entityGenerator.CodeProviders.Add(new RemoteContextGenerator("DatenContext", typeof(IDatenContext)));
        entityGenerator.CodeProviders.Add(new RemoteContextGenerator("TabellenContext", typeof(ITabellenContext)));
        entityGenerator.CodeProviders.Add(new RemoteContextGenerator("MailContext", typeof(IMailContext)));
        entityGenerator.CodeProviders.Add(new JsonSerializerCodeGenerator());
        entityGenerator.Aspects.Add(new NotifyPropertyChangedAspect());
        entityGenerator.Aspects.Add(new RemoteLazyLoadingAspect());
        entityGenerator.Aspects.Add(new IdBasedEqualsAndHashCodeAspect());
        // The cached assembly is used when it loads. Only a file-system error, such as a missing
        // cache, leads to generating it; other exceptions propagate.
        Assembly entityAssembly;
        try
        {
            entityAssembly = entityGenerator.LoadCachedAssembly();
        }
        catch (Exception e) when (e.IsFileSystemException())
        {
            entityAssembly = entityGenerator.GenerateAndLoadAssembly();
        }

        // These names must match the classes the generators emit in SeldaRen.BusinessModel, the
        // namespace given to EntityGenerator.
        var serializer = CreateInstanceByName<IJsonSerializer>(entityAssembly, "SeldaRen.BusinessModel.GeneratedJsonSerializer");
        // This order fixes the indices 0, 1 and 2 that the DataContexts initializer below casts.
        var factories = new[] { "Daten", "Tabellen", "Mail" }.Select(name =>
        {
            var factory = CreateInstanceByName<RemoteContextFactory>(entityAssembly, $"SeldaRen.BusinessModel.{name}ContextFactory");
            factory.ApplyModelDescription(modelDescription);
            // A delegate, so a handler is created each time the factory asks for one. It reads
            // factory.TypeMapping only then, after ApplyModelDescription.
            factory.CrudHandlerFactory = () => new HttpTransportHandler(httpClient, serializer, factory.TypeMapping);
            return factory;
        }).ToArray();

        return new DataContexts
        {
            EvvovioTypeMapping = InterfaceClassMapper.Merge(factories.Select(x => (InterfaceClassMapper)x.TypeMapping).ToArray()),
            DatenContextFactory = (IDataContextFactory<IDatenContext>)factories[0],
            TabellenContextFactory = (IDataContextFactory<ITabellenContext>)factories[1],
            MailContextFactory = (IDataContextFactory<IMailContext>)factories[2],
            Serializer = serializer,
        };
    }
}
