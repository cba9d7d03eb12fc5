/*
 * Sets up the server's services and HTTP pipeline in two phases: ConfigureServices registers
 * services, and Configure later resolves them from the built app and wires up middleware,
 * endpoints and handlers, so it depends on what the first phase registered. ConfigureServices also
 * acts at once: it changes the process working directory, verifies the license assembly's
 * signature, loads plug-ins from configuration under signature checks, and points the legacy
 * library at its drive mapping, ini and features settings. The PlugInService created there is
 * registered as a singleton instance, so Configure resolves that same object to let plug-ins use
 * services and configure the app. Configure finishes by adding save handlers to the event bus,
 * deciding whether security is enabled, and starting the legacy serializer and reference check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.BusinessModel.Extensions;
using Evvovio.BusinessModel.Serialization;
using Evvovio.Common;
using Evvovio.Core;
using Evvovio.Core.Configuration;
using Evvovio.Core.EventBus;
using Evvovio.Core.Extensions;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;
using Evvovio.Data.EntityFrameworkCore;
using Evvovio.Data.EventBus;
using Evvovio.Data.Remote.Json;
using Evvovio.Data.TypeMapping;
using Evvovio.Dokumentverwaltung.Common;
using Evvovio.Legacy;
using Evvovio.License;
using Evvovio.Metadata;
using Evvovio.Metadata.Extensions;
using Evvovio.PlugIns;
using Evvovio.PlugIns.AspNetCore;
using Evvovio.Security;
using Evvovio.Security.Legacy;
using SeldaRen.Authorization.Filter;
using SeldaRen.Authorization.Middleware;
using SeldaRen.Data;
using SeldaRen.Data.EventBus;
using SeldaRen.Data.Extensions;
using SeldaRen.Extensions;
using SeldaRen.HealthCheck;
using SeldaRen.License;
using Evvovio.Signature;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Win32;
using Serilog;

using CoreLogging = Evvovio.Core.Logging;

namespace SeldaRen
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class EvvovioStartup
    {
        static readonly ILogger Log = CoreLogging.LoggerExtensions.ForCurrentClass(Serilog.Log.Logger);

        public EvvovioStartup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        [SuppressMessage("ReSharper", "MethodTooLong")]
        public void ConfigureServices(IServiceCollection services)
        {
            // Records the runtime version and the full command line, which the ini lookup below
            // also reads.
            Log.Information($"Server started with Framework-Version:{System.Environment.Version} and arguments:\"{string.Join(" ", System.Environment.GetCommandLineArgs())}\"");
            string commonApplicationDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvovio", "Server");
            // The directory is created first because SetCurrentDirectory throws for a path that
            // does not exist; CreateDirectory does nothing when it already exists. Relative paths
            // used later in the process resolve against this folder.
            Directory.CreateDirectory(commonApplicationDataPath);
            Directory.SetCurrentDirectory(commonApplicationDataPath);
            Log.Debug("Working directory: " + Directory.GetCurrentDirectory());

            Log.Debug("Configure localization options");
            services.ConfigureLocalizationOptions("en-US", "en-GB", "en", "de", "de-DE", "de-AT", "de-CH", "hr-HR", "hr-BA",
                "tr-TR");
            Log.Debug("Verify signatures");
            // The constructor throws here if the program's own signature is corrupted, which stops
            // startup before any service is registered.
            var signature =
                new AuthenticodeSignature(typeof(EvvovioStartup), Configuration.GetValue<SignatureOption>(ServerConfiguration.SecurityPluginSignatureOptions));
            // Passing true forces this check even when the configured option is None, so in
            // RELEASE builds the license assembly must carry the program's certificate, unless the
            // program itself is unsigned.
            signature.VerifyAssembly(typeof(Evvovio.License.License), true);

            Log.Debug("Add PlugInService");
            PlugInService plugInService = new PlugInService(PlugIns.Requirements.ProcessType.Server);
            IConfigurationSection plugInSection = Configuration.GetSection("PlugIns");

            // The handler is attached only while LoadFromConfig runs, so only the plug-in
            // assemblies loaded from the PlugIns section are verified. A file that fails throws
            // out of ConfigureServices.
            signature.HookPluginLoading(plugInService);
            plugInService.LoadFromConfig(plugInSection);
            signature.UnhookPluginLoading(plugInService);
            // The same instance is used below for SetConfiguration, AddServices and the plug-in
            // health check, and Configure resolves it again through IPlugInService.
            services.TryAddSingleton<IPlugInService>(plugInService);
            Log.Debug("Set configuration in PlugIns");
            plugInService.SetConfiguration(Configuration);

            Log.Debug("Add RecurrenceTaskService");
            services.TryAddSingleton<IRecurringTaskService, RecurringTaskService>();

            Log.Debug("Add MetadataSevice");
            services.AddMetadataServices();

            Log.Debug("Add DriveMapperService");
            string originalDrive = Configuration.GetValue<string>(ServerConfiguration.DriveMappingOriginalDrive);
            string targetDrive = Configuration.GetValue<string>(ServerConfiguration.DriveMappingTargetDrive);
            // Drive mapping is set up only when both drives are configured; if just one is set, it
            // is ignored.
            if (!string.IsNullOrEmpty(originalDrive) && !string.IsNullOrEmpty(targetDrive))
            {
                LegacyLibrary.InitializeDriveMapper(originalDrive, targetDrive);
            }

            // An ini path from configuration takes precedence; the command line is searched only
            // when it is empty.
            string iniFilePath = Configuration.GetValue<string>(ServerConfiguration.EvvovioDataIni);
            if (!string.IsNullOrEmpty(iniFilePath))
            {
                Log.Information("Using ini path from settings file ({IniPath})", iniFilePath);
                LegacyLibrary.SetIni(iniFilePath);
            }
            else
            {
                // search for EvvovioData.Ini by command line when It was not available in config
                string evvovioDataSettingsInCommandLine = Environment
                    .GetCommandLineArgs()
                    .FirstOrDefault(x => x.Contains("settings:", StringComparison.CurrentCultureIgnoreCase));
                // The match is a case-insensitive substring test, so the first argument containing
                // settings: anywhere is used.
                if (!string.IsNullOrEmpty(evvovioDataSettingsInCommandLine))
                {
                    // The index is that of the first colon plus one, so for
                    // settings:X:\App\Config\Server the slice starts at X and keeps the drive
                    // colon.
                    int startIndexOfCommandLineSettingsValue =
                        evvovioDataSettingsInCommandLine.IndexOf(':', StringComparison.InvariantCultureIgnoreCase) + 1;

                    // For an argument like settings:"X:\App\Config\Server" the quotes are trimmed,
                    // GetParent gives X:\App\Config, Parent gives X:\App, and Evvovio.ini is
                    // appended, giving X:\App\Evvovio.ini.
                    iniFilePath = Directory.GetParent(
                                          // cut off "settings:" from var and remove " from the string
                                          evvovioDataSettingsInCommandLine[
                                              startIndexOfCommandLineSettingsValue..].Trim('"'))
                                          // get top config level of this path
                                      ?.Parent // EvvovioDataIni is in config folder (which is parented by application folder and data folder)
                                          // build path to ini file
                                      ?.FullName + @"\Evvovio.ini";

                    // If either parent is missing, the chain yields null and the concatenation
                    // leaves only \Evvovio.ini, which is then tested. When no file exists, SetIni
                    // is not called and no message is logged.
                    if (File.Exists(iniFilePath))
                    {
                        LegacyLibrary.SetIni(iniFilePath);
                    }
                }
            }

            string featuresPath = Configuration.GetValue<string>(ServerConfiguration.EvvovioDataFeaturesPath);
            if (!string.IsNullOrEmpty(featuresPath))
            {
                Log.Information("Using features.xml path from settings file ({FeaturesPath})", featuresPath);
                LegacyLibrary.SetFeaturesPath(featuresPath);
            }

            Log.Debug("Add localization factory");
            services.AddLocalizationFactory();

            // Add AspNetCore services
            Log.Debug("Add Global 404 page");
            // The pages of this part lie under src/Pages.
            services.AddRazorPages(options => options.RootDirectory = "/src/Pages");

            Log.Debug("Add legacy services");
            services.AddLegacyServices();

            Log.Debug("Add legacy serializer");
            services.AddLegacySerializer();

            Log.Debug("Add security guards");
            services.TryAddTransient<ISecurityCommitGuard, SecurityCommitGuard>();

            Log.Debug("Add data contexts");
            // Registers the data contexts built by ServerContextBuilder; the JSON serializer
            // registered next goes through the same AddSerializer extension.
            services.AddDataContexts<ServerContextBuilder>();
            services.AddSerializer<IJsonSerializer>();

            Log.Debug("Add entity cache.");
            services.TryAddSingleton<IEntityCache, EntityCache>();

            Log.Debug("Add security server.");

            // The provider is given the service provider and the three context interfaces whose
            // database information it exposes.
            services.AddSingleton<IDatabaseInformationProvider>(sp => new DbContextInformationProvider(sp, typeof(IDatenContext), typeof(ITabellenContext), typeof(IMailContext)));
            services.AddSingleton<IUserResolver, UserResolver>();

            services.AddEvvovioSecurityServer();

            Log.Debug("Add http client");
            services.AddHttpClient(Configuration);

            Log.Debug("Add validator service");
            services.AddValidatorService();

            Log.Debug("Add maintenance service");
            services.AddMaintenanceService();

            Log.Debug("Add asp.net core services");
            services.AddResponseCompression();

            Log.Debug("Add sessions");
            // IsEssential lets the session cookie be set even when cookie consent has not been
            // given.
            services.AddDistributedMemoryCache()
                .AddSession(x => x.Cookie.IsEssential = true);

            // ASP.NET Core's authorization middleware passes its challenge and forbid results to
            // this handler, so forbidden responses are shaped by ChangeForbidResponseMiddleware.
            services.AddSingleton<IAuthorizationMiddlewareResultHandler, ChangeForbidResponseMiddleware>();

            services.AddMvc(options =>
            {
                // Every MVC action gets a DefaultAuthorizationFilter built with the name
                // AllowUser.
                options.Filters.Add(new DefaultAuthorizationFilter("AllowUser"));
            });

            // The builder returned by AddMvc exposes the ApplicationPartManager, which lets
            // CrudPlugIn remove controllers before controller discovery runs.
            IMvcBuilder builder = services.AddMvc();
            CrudPlugIn.RemoveCrudControllers(builder.PartManager);

            services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

            CertificateReader.Config = Configuration;

            Log.Debug("Add Authentication and Authorization");
            services.AddEvvovioAuthentication(Configuration);

            Log.Debug("Add license services");
            services.AddLicenseServices();

            Log.Debug("Add services from PlugIns");
            // Plug-in registrations come after all built-in ones, so they can see the services
            // already added to the collection.
            plugInService.AddServices(services);

            Log.Debug("Add EventBusService");
            services.AddSingleton<IEventBusService, EventBusService>();

            Log.Debug("Add FeatureService");
            services.AddFeatureService();

            Log.Debug("Add ReferenceCheck");
            services.AddReferenceCheck();

            Log.Debug("Add exception filter");
            services.AddControllers(options => options.Filters.Add<ExceptionFilter>());

            // The plug-in check is created through type activation, with the PlugInService
            // instance passed as an extra constructor argument. Both checks report Unhealthy when
            // they fail.
            services.AddHealthChecks()
                .AddCheck<MaintenanceHealthCheck>("Maintenance", tags: new[] { "Information" }, failureStatus: HealthStatus.Unhealthy)
                .AddTypeActivatedCheck<PluginHealthCheck>("Plugins", failureStatus: HealthStatus.Unhealthy, tags: new[] { "plugin" }, plugInService);

            // The LocalMode check is added only when local mode is switched on in configuration.
            if (Configuration.GetValue<bool>(ServerConfiguration.IsLocalMode))
            {
                services.AddHealthChecks()
                    .AddCheck<LocalModeHealthCheck>("LocalMode", tags: new[] { "Information" }, failureStatus: HealthStatus.Unhealthy);
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        public void Configure(
            WebApplication app)
        {
            // Needs the app built from the services registered in ConfigureServices; the required
            // services resolved below throw if they are not registered.
            ArgumentGuard.ThrowIfNull(app, nameof(app));
            // The external models must be added before the first ITypeMapping builds the model.
            app.Services.UseDms();
            app.Services.UseLicenseDbModels();

            Log.Debug("Add metadata types.");
            IMetadataService metadataService = app.Services.GetRequiredService<IMetadataService>();
            ITypeMapping mapping = app.Services.GetRequiredService<ITypeMapping>();
            // Only mapped types that carry TypeMetadataAttribute are handed to the metadata
            // service.
            metadataService.AddTypes(mapping.Types.Where(x => x.HasAttribute<Metadata.Attributes.TypeMetadataAttribute>()));

            app.UseRequestLocalization();
            app.UseHsts();
            app.UseResponseCompression();
            app.UseSession();

            if (Configuration.GetValue<bool>(ServerConfiguration.EnforceHttps))
            {
                app.UseHttpsRedirection();
            }

            // Placed ahead of static files and routing, so it sees each request before those
            // middlewares do.
            app.UseMaintenanceModeMiddleware();

            app.UseStaticFiles();
            app.UseRouting();

            // JwtSecurityTokenHandler changes claim-type if found in AspNet Core (http://openid.net/specs/openid-connect-core-1_0.html#StandardClaims)
            // Sub is mapped to http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier
            JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();

            // Authentication and authorization come after UseRouting, as ASP.NET Core needs for
            // endpoint-based authorization. ChangeUnauthorizedResponseMiddleware sits between
            // them, so it wraps authorization and everything after it.
            app.UseAuthentication();
            app.UseMiddleware<ChangeUnauthorizedResponseMiddleware>();
            app.UseAuthorization();
            app.UseLicenseServices();

            UseEventBus(app);
            EnsureServerAddressFeatureContainsAddress(app);

            // This is the singleton registered in ConfigureServices. Plug-ins first use the app's
            // services, then add their own parts to the pipeline, before the security server is
            // set up.
            IPlugInService plugInService = app.Services.GetRequiredService<IPlugInService>();
            Log.Debug("Use services from PlugIns");
            plugInService.UseServices(app.Services);

            Log.Debug("Configure app from PlugIns");
            plugInService.ConfigureApp(app);

            UseSecurityServer(app);

            app.MapControllers();
            app.MapHealthChecks("/health", new HealthCheckOptions().SetJsonResponseWriter());

            // Error status codes are re-executed against a page path built from the code, for
            // example 404 becomes /errors/Page404.
            app.UseStatusCodePagesWithReExecute("/errors/Page{0}");
            app.MapRazorPages();

            app.UseStartupMaintenanceMode();

            Log.Debug("Use LegacySerializer");
            app.UseLegacySerializer();
            Log.Debug("Use ReferenceCheck");
            app.Services.UseReferenceCheck();
        }

        private void EnsureServerAddressFeatureContainsAddress(IApplicationBuilder app)
        {
            var serverAddressesFeature = app.ServerFeatures.Get<Microsoft.AspNetCore.Hosting.Server.Features.IServerAddressesFeature>();

            if (serverAddressesFeature != null && serverAddressesFeature.Addresses.Count == 0)
            {
                // Ensure server address is available in serverAddressesFeature
                var sections = Configuration.GetSubSection(ServerConfiguration.KestrelEndpoints).GetChildren();
                var addresses = sections.Select(e => e.GetValue<string>("Url"));
                var address = addresses.FirstOrDefault(e => e.Contains("https", StringComparison.OrdinalIgnoreCase))
                    ?? addresses.FirstOrDefault(e => e.Contains("http", StringComparison.OrdinalIgnoreCase));
                // Nothing is added if no Url matched or if the address collection is read-only.
                if (address != null && !serverAddressesFeature.Addresses.IsReadOnly)
                {
                    serverAddressesFeature.Addresses.Add(address);
                }
            }
        }

        /// <summary>
        /// Turns on save events for the application services, then adds the handlers. The comments
        /// mark which ones act before saving and which after.
        /// </summary>
        private static void UseEventBus(IApplicationBuilder app)
        {
            app.ApplicationServices.UseSaveEvents();
            IEventBusService eventBusService = app.ApplicationServices.GetRequiredService<IEventBusService>();

            eventBusService.Handlers.Add(new CurrentUserHandler(app.ApplicationServices));

            // Before saving: Sets AktLeistungId for all entities
            eventBusService.Handlers.Add(new AktLeistungIdSaveHandler(app.ApplicationServices));

            // Before saving: Sets legacy leistung values, if they are a relation and not null.
            eventBusService.Handlers.Add(new LeistungLegacyForOldSpecialProgramsSaveHandler(app.ApplicationServices));

            // Before saving: Sets Schlagwort_List for all entities
            eventBusService.Handlers.Add(new SchlagwortSaveHandler(app.ApplicationServices, new SchlagwortFactoryProvider(app.ApplicationServices.GetRequiredService<ITypeMapping>())));

            // Before saving: Sets modification info for all entities
            eventBusService.Handlers.Add(new ModificationInfoSaveHandler(app.ApplicationServices));

            // After saving: Create change log entries
            eventBusService.Handlers.Add(new LegacyChangeLogHandler(app.ApplicationServices));
            // After saving: Create entries in History
            eventBusService.Handlers.Add(new HistorySaveHandler(app.ApplicationServices));
        }

        /// <summary>
        /// A configured value for IsSecurityEnabled wins. Only when it is absent is the database
        /// read: security is on only if the Vorgabe with Art IsLizSecurity and Sachbearbeiter T0
        /// has Wert "1", and a missing row turns it off.
        /// </summary>
        private static void UseSecurityServer(IApplicationBuilder app)
        {
            var config = app.ApplicationServices.GetRequiredService<IConfiguration>();

            bool? securityEnabled = config.GetValue<bool?>(ServerConfiguration.IsSecurityEnabled);
            if (securityEnabled == null)
            {
                using (IEvvovioContext evvovioContext = app.ApplicationServices.GetContext())
                {
                    IVorgabe vorgabe = evvovioContext.Vorgaben.FirstOrDefault(x =>
                        x.Art == "IsLizSecurity" && x.Sachbearbeiter == "T0");
                    securityEnabled = vorgabe?.Wert == "1";
                }
            }

            // Value cannot throw here, because the branch above always assigns a non-null result
            // when the setting was missing.
            if (securityEnabled.Value)
            {
                int interval = config.GetValue<int>(ServerConfiguration.SecurityInvalidationIntervalInMinutes);
                // Invalidation is set up only for a positive interval; zero, a missing value or a
                // negative value skips it.
                if (interval > 0)
                {
                    Log.Information("Set security invalidationinterval to {minutes} minutes", interval);
                    app.ApplicationServices.UseSecurityInvalidation(TimeSpan.FromMinutes(interval));
                }

                // Each override is applied only when its setting is present, so an absent key
                // keeps the provider's own default.
                app.ApplicationServices.UseRightsProvider(x =>
                {
                    bool? loadAllUsers =
                        config.GetValue<bool?>(ServerConfiguration.SecurityLoadAllUsers);
                    if (loadAllUsers.HasValue)
                    {
                        x.LoadAllUsers = loadAllUsers.Value;
                        Log.Information("Override SecuritySettings: All users are loaded: {value}.",
                            loadAllUsers.Value);
                    }

                    bool? loadReadRights =
                        config.GetValue<bool?>(ServerConfiguration.SecurityLoadReadRights);
                    if (loadReadRights.HasValue)
                    {
                        x.ProvidesReadRights = loadReadRights.Value;
                        Log.Information("Override SecuritySettings: Load read rights: {value}.",
                            loadReadRights.Value);
                    }

                    // The customer name of the current license is used when a license service and
                    // license are available. Otherwise the configured SecurityKanzlei value is
                    // used.
                    string customerName =
                        app.ApplicationServices.GetService<ILicenseServerService>()?.CurrentLicense?.Data
                            .CustomerName ??
                        config.GetValue<string>(ServerConfiguration.SecurityKanzlei);
                    x.Kanzlei = customerName;
                });
            }
            else
            {
                // When security is off, the security server is marked disabled only if one is
                // registered; a missing service is skipped.
                var securityServer = app.ApplicationServices.GetService<ISecurityServerService>();
                if (securityServer != null)
                {
                    securityServer.IsSecurityEnabled = false;
                }

                Log.Information("Security is disabled");
            }
        }
    }
}
