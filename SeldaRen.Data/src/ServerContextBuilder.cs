/*
 * Builds the server's data access layer. It loads or generates entity classes for three SQL Server
 * databases, Daten, Tabellen and Mail, creates one EF Core context factory per database, and
 * combines them behind IEvvovioContext. Both steps sit behind Lazy values, so nothing is generated
 * or connected until DataContexts is first read. Connection strings come from the ini file. Server
 * and database are cut out of a slash-separated entry. Credentials either use integrated security
 * or come from a SWID entry, falling back to built-in defaults.
 */
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.CodeGeneration.Aspects;
using Evvovio.CodeGeneration.EntityFrameworkCore;
using Evvovio.CodeGeneration.Remote;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.Legacy;
using Evvovio.Legacy.Extensions;
using Evvovio.Legacy.Settings;
using Evvovio.PlugIns;
using SeldaRen.Authorization;
using SeldaRen.Data.EventBus;
using SeldaRen.Data.Localization;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.SqlServer.Server;
using Serilog;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace SeldaRen.Data;

public class ServerContextBuilder : ContextBuilder
{
  private readonly IEvvovioIni evvovioIni;
  private readonly Lazy<Assembly> entityAssemblyLazy;
  private readonly Lazy<DataContexts> dataContextsLazy;
  private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

  public ServerContextBuilder(IPlugInService plugInService, IEvvovioIni evvovioIni)
    : base(plugInService)
  {
    // Set up first because CreateDbContextFactory copies these entries into each factory's
    // options; interceptors added after DataContexts is first read are never applied.
    Interceptors = new List<IInterceptor>();
    AddExternalModel(modelDescriptionBuilder =>
    {
      // Adds IRefreshToken, stored in table RefreshToken, to the Mail context's model.
      modelDescriptionBuilder.Type<IRefreshToken>()
        .ToTable("RefreshToken")
        .ToContext<IMailContext>();
      LeistungLegacyForOldSpecialProgramsSaveHandler.MapDatenTypes(modelDescriptionBuilder);
    });

    this.evvovioIni = ArgumentGuard.ThrowIfNull(evvovioIni);
    // The model description is created only when the assembly is first needed, so the external
    // model registered above is included.
    entityAssemblyLazy = new Lazy<Assembly>(() => CreateEntityAssembly(CreateModelDescription()));
    // Chains on the assembly lazy, so the first DataContexts read generates the assembly and then
    // creates the factories.
    dataContextsLazy = new Lazy<DataContexts>(() => CreateServerContextFactories(entityAssemblyLazy.Value));
  }

  public override DataContexts DataContexts => dataContextsLazy.Value;

  public IList<IInterceptor> Interceptors { get; }

  /// <summary>
  /// Generates entity classes for three EF Core contexts plus a combined IEvvovioContext, a JSON
  /// serializer and a global dictionary.
  /// </summary>
  private static Assembly CreateEntityAssembly(ModelDescription modelDescription)
  {
    var entityGenerator = new EntityGenerator("SeldaRen.BusinessModel", modelDescription);

    entityGenerator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("DatenContext", typeof(IDatenContext)));
    entityGenerator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("TabellenContext", typeof(ITabellenContext)));
    entityGenerator.CodeProviders.Add(new EntityFrameworkCoreContextGenerator("MailContext", typeof(IMailContext)));
    entityGenerator.CodeProviders.Add(new MultiDataContextGenerator(typeof(IEvvovioContext)));
    entityGenerator.CodeProviders.Add(new JsonSerializerCodeGenerator());
    entityGenerator.CodeProviders.Add(new GlobalDictionaryGenerator());

    entityGenerator.Aspects.Add(new EntityFrameworkCoreAttributesAspect());
    entityGenerator.Aspects.Add(new EntityFrameworkCoreLazyLoadingAspect());
    entityGenerator.Aspects.Add(new IdBasedEqualsAndHashCodeAspect());

    // Only file system errors fall back to generating a fresh assembly; any other failure from the
    // cached load propagates.
    try
    {
      return entityGenerator.LoadCachedAssembly();
    }
    catch(Exception e) when(e.IsFileSystemException())
    {
      Log.Warning("Could not use cached assembly, create a new one.");
      return entityGenerator.GenerateAndLoadAssembly();
    }
  }

  private static string GetServerFromIniValue(string iniValue)
  {
    // Takes the text between the first and last slash. Example: "SQL/host/inst/db" has its first
    // slash at 3 and its last at 13, so Substring(4, 9) gives "host/inst", which is returned as
    // "host\inst". A value with no slash is rejected as a JET configuration.
    var startIndex = iniValue.IndexOf('/', StringComparison.OrdinalIgnoreCase);
    var endIndex = iniValue.LastIndexOf('/');
    if(startIndex < 0)
    {
      throw new InvalidOperationException(Localizer.Localize("Evvovio.ini ist für einen JET Bestand konfiguriert, es wird ein SQL Server Bestand vorausgesetzt."));
    }
    return iniValue.Substring(startIndex + 1, endIndex - startIndex - 1).Replace("/", "\\", StringComparison.OrdinalIgnoreCase);
  }

  private static string GetDatabaseFromIniValue(string iniValue)
  {
    // Returns everything after the last slash; for "SQL/host/inst/db" that is "db".
    var startIndex = iniValue.LastIndexOf('/');
    return iniValue.Substring(startIndex + 1);
  }

  private static string DecryptDatabaseCredentials(string text)
  {
    // The text is escaped and then run through EncryptText with a fixed key; the caller splits the
    // result into CRLF-separated lines.
    var xor = EvvovioCryptography.EscapeString(text);
    var xorList = EvvovioCryptography.EncryptText(xor, "<credentials-key>");
    return xorList;
  }

  /// <summary>
  /// Builds one factory per database and combines them behind IEvvovioContext. The type mappings
  /// are merged so that any entity interface resolves to its generated class.
  /// </summary>
  private DataContexts CreateServerContextFactories(Assembly entityAssembly)
  {
    var datenFactory = CreateDbContextFactory(entityAssembly, "Daten");
    var tabellenFactory = CreateDbContextFactory(entityAssembly, "Tabellen");
    var mailFactory = CreateDbContextFactory(entityAssembly, "Mail");
    // These generated type names must match those produced by the generators in
    // CreateEntityAssembly.
    var mainFactory = new MultiDataContextFactory<IEvvovioContext>(
      entityAssembly.GetType("SeldaRen.BusinessModel.EvvovioContext")!,
      datenFactory,
      tabellenFactory,
      mailFactory
    );

    // The casts require each factory's TypeMapping to be an InterfaceClassMapper; the merged
    // mapping lets one lookup resolve interfaces from all three databases.
    var mergedMapping = InterfaceClassMapper.Merge((InterfaceClassMapper)datenFactory.TypeMapping, (InterfaceClassMapper)tabellenFactory.TypeMapping, (InterfaceClassMapper)mailFactory.TypeMapping);

    var serializer = CreateInstanceByName<IJsonSerializer>(entityAssembly, "SeldaRen.BusinessModel.GeneratedJsonSerializer");
    return new DataContexts
    {
      EvvovioTypeMapping = mergedMapping,
      EvvovioContextFactory = mainFactory,
      DatenContextFactory = (IDataContextFactory<IDatenContext>)datenFactory,
      TabellenContextFactory = (IDataContextFactory<ITabellenContext>)tabellenFactory,
      MailContextFactory = (IDataContextFactory<IMailContext>)mailFactory,
      Serializer = serializer
    };

  }

  private DbContextFactory CreateDbContextFactory(Assembly entityAssembly, string factoryName)
  {
    // The logger carries the generated context type, e.g. SeldaRen.BusinessModel.DatenContext, so
    // log lines show which database they belong to.
    var logger = Log.Logger.ForContext(entityAssembly.GetType($"SeldaRen.BusinessModel.{factoryName}Context")!);
    var loggerFactory = new LoggerFactory();
    loggerFactory.AddSerilog(logger);

    var optionBuilder = new DbContextOptionsBuilder().UseLoggerFactory(loggerFactory)
      .UseSqlServer(BuildConnectionString(factoryName))
      .AddInterceptors(new MaintenanceDbCommandInterceptor());
    // MaintenanceDbCommandInterceptor is registered first, then these entries in list order.
    foreach(var interceptor in Interceptors)
    {
      optionBuilder.AddInterceptors(interceptor);
    }

    // e.g. "Daten" resolves SeldaRen.BusinessModel.DatenContextFactory, which receives the options
    // built above.
    var factory = CreateInstanceByName<DbContextFactory>(entityAssembly, $"SeldaRen.BusinessModel.{factoryName}ContextFactory");
    factory.ContextOptions = optionBuilder.Options;
    factory.ExpressionRedirector.MapDataQueryableExtensionsToEntityFrameworkCore();
    factory.ExpressionRedirector.MapDbFunctionsToEntityFrameworkCore();
    return factory;
  }

  private string BuildConnectionString(string factoryName)
  {
    // Ini keys differ from factory names: "Daten" becomes "DatenBank" and "Mail" becomes
    // "MailBank", but "Tabellen" becomes "TabellBank". The comparison ignores case.
    if(factoryName.ToUpperInvariant() == "TABELLEN")
    {
      factoryName = "Tabell";
    }
    factoryName += "Bank";
    var data = evvovioIni.ReadValue(factoryName, "Benutzer Default");
    if(string.IsNullOrEmpty(data))
    {
      throw new InvalidOperationException(Localizer.Localize("Kein Ini-Eintrag für Schlüssel {0} vorhanden.", factoryName));
    }

    var builder = new StringBuilder();
    builder.Append($"Server={GetServerFromIniValue(data)};");
    builder.Append($"Database={GetDatabaseFromIniValue(data)};");
    builder.Append("TrustServerCertificate=True;");

    // Only the exact value "1" switches to Windows authentication, and then no user or password is
    // appended.
    if(evvovioIni.ReadValue("IntegratedSecurity", "Options") == "1")
    {
      builder.Append("Integrated Security=SSPI;");
      return builder.ToString();
    }

    var user = "evvovio";
    var password = "<default-db-password>";
    var swAttribute = evvovioIni.ReadValue("SWID", "Benutzer Default");
    if(!string.IsNullOrEmpty(swAttribute))
    {
      // Blank lines are dropped. One line is the password, used with the default user. Two lines
      // are the password, then the user. More than two lines are rejected.
      var swList = DecryptDatabaseCredentials(swAttribute)
        .Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
      if(swList.Length > 2)
      {
        throw new InvalidOperationException(Localizer.Localize("Ungültiger SWID-Eintrag: {0}", swAttribute));

      }
      password = swList[0];
      if(swList.Length == 2)
      {
        user = swList[1];
      }
    }

    builder.Append($"User ID={user};");
    // Double quotes inside the password are doubled and the whole value is quoted, so a password
    // a"b becomes Pwd="a""b".
    builder.Append($"Pwd=\"{password.Replace("\"", "\"\"", StringComparison.InvariantCulture)}\";");

    var result = builder.ToString();
    return result;
  }
}
