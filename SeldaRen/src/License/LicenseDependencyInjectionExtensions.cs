/*
 * Registers the licensing services, maps their stored entries onto database tables, and hooks
 * licensing into the app at startup. AddLicenseServices runs during service registration.
 * UseLicenseDbModels runs on the built provider so the context builder knows the licence and
 * session tables. UseLicenseServices then loads the licence file into the server service, adds the
 * licence middleware and writes out the customer key file. The licence store is one shared
 * singleton, used both by the customer key calculator and through the store interface.
 */
using Evvovio.Authorization.Server;
using Evvovio.BusinessModel;
using Evvovio.CodeGeneration;
using Evvovio.Legacy.Extensions;
using Evvovio.License;
using Evvovio.License.AspNetCore;
using SeldaRen.Authorization;

namespace SeldaRen.License;

internal static class LicenseDependencyInjectionExtensions
{
    /// <summary>
    /// RSA public key in XML form, passed to the RSA signature validator registered below.
    /// </summary>
    private const string PublicKey = "<RSAKeyValue><Modulus>wVo/QanUSH5bhEVs3hVcVtgbb5sFq6c5Oh4UGGZ+9hfiEWZqw/Tx2nuvo8hCXdH8TuqcZTh4Ly5i47oZpcvSs4WxXO2+zFS7kzlbDvAYT7HexRd0f6i/o1R/z6qM80ZT2n6PRmh4oej3wCI5YZ0MihmBETeCXUmEtBdPMvFWb+682k/dQsYi4FMoY2v1TSiK4FrMkdpmeY6gwvqNuh487d4l9vC9ZhWapywrPSWqQ+irSYppGMyZNVT/zW3zO/As4YDxx9UxMzJbklfLekBYNT59jidh/soG0+wUABULVESc9RlV9K5SxK1y4Os7q0oeG9BqvDs14j5GqJGgezx4yZcw15uRS3ZuizXfEsi+F+vNBzNba+5ULWDaKicwSlnar3/JF4788Rr1ZzXPrJY/ODBTLxydiMs86x2goIHR/vKjecD6cPBVfBpdq8xSO08OxLBFWMz+h9pV7jpp13CnRn389yDaWV6xpfXqhp48zfMvlJEy9YolcOE95tS4XrFjFsQyLjlRusxg82pprlDaxRLZ+InVUz5qc5dZs6mV8fkX98z9KLln1vxOlX2/U+qkJYWF17+DzlKtPG5a8tg5ki7SIqFG2TJ8twUcK0tROIE45NwL4DDn038eMslerwFxbwVIRZR8xKQ0plMWc7nCFnb6h15lh2VYDlHxo1VI7zE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>\r\n";

    public static void AddLicenseServices(this IServiceCollection services)
    {
        services.AddSingleton<ILicenseSignatureValidator>(new LicenseRSASignatureValidator(PublicKey));
        services.AddSingleton<ISessionStore, MultiServerSessionStore>();
        services.AddSingleton<ILicenseStore, LicenseStore>();
        services.AddSingleton<INewInstallationPlausibilityCheck, NewInstallationPlausibilityCheck>();
        services.AddSingleton<ILicenseServerService, LicenseServerService>();
        // A factory registration hands the calculator the already registered licence store
        // singleton, together with the data database path read from the ini settings.
        services.AddSingleton<ICustomerKeyCalculator>(sp =>
        {
            var db = sp.GetRequiredService<ILicenseStore>();
            return new CustomerKeyDatabaseCalculator(sp.GetRequiredService<Legacy.Settings.IEvvovioIni>().GetDatenDbPath(), db);
        });
        // With this flag false, controllers that carry no licence attribute are not made to
        // require a licence by the middleware.
        services.AddSingleton(new LicenseMiddlewareOptions
        {
            NeedsLicenseForControllersWithoutAttribute = false
        });
        services.AddTnrClaim();
        services.AddRequiredClaims();
    }

    public static void UseLicenseDbModels(this IServiceProvider serviceProvider)
    {
        var builder = serviceProvider.GetRequiredService<ContextBuilder>();
        builder.AddExternalModel(modelBuilder =>
        {
            modelBuilder.Type<ILicenseStoreEntry>().ToContext<IDatenContext>().ToTable("Lizenz");

            modelBuilder.Type<ISessionEntry>().ToContext<IMailContext>().ToTable("Sessions");
            // Session modules point back to their session and are deleted together with it.
            modelBuilder.Type<ISessionEntry>().Property(x => x.Modules).HasBackReference(x => x.Session).OnDelete(DeleteBehavior.DeleteRelatedObject);
            // The database fills Timestamp with the server's UTC time when an insert leaves it
            // unset.
            modelBuilder.Type<ISessionEntry>().Property(x => x.Timestamp).HasDefaultValueSql("GETUTCDATE()");

            modelBuilder.Type<ISessionModule>().ToContext<IMailContext>().ToTable("SessionModules");
            // ModuleId is stored in a column named Module.
            modelBuilder.Type<ISessionModule>().Property(x => x.ModuleId).ToColumn("Module");
        });
    }

    public static void UseLicenseServices(this IApplicationBuilder app)
    {
        // The licence is read first, so the server service is initialised before the app starts
        // serving requests through the middleware.
        ReadLicense(app.ApplicationServices);
        app.UseMiddleware<LicenseMiddleware>();
        ExportCustomerKey(app);
    }

    private static void ExportCustomerKey(IApplicationBuilder app)
    {
        var calculator = app.ApplicationServices.GetRequiredService<ICustomerKeyCalculator>();
        var registry = app.ApplicationServices.GetRequiredService<Legacy.Settings.IEvvovioRegistry>();
        // WriteAllText replaces any existing Customerkey.lic, so the file holds the key computed
        // at the latest startup.
        File.WriteAllText(Path.Combine(registry.IniDirectory, "Customerkey.lic"), calculator.GetCustomerKey());
    }

    private static void ReadLicense(IServiceProvider serviceProvider)
    {
        var licenseService = serviceProvider.GetRequiredService<ILicenseServerService>();
        var registry = serviceProvider.GetRequiredService<Legacy.Settings.IEvvovioRegistry>();
        var path = Path.Combine(registry.IniDirectory, "Evvovio.lic2");
        // Without Evvovio.lic2 in the ini directory, Init is not called and the service keeps
        // whatever state it starts with.
        if (File.Exists(path))
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            var license = LicenseJsonReader.ReadLicense(stream);
            licenseService.Init(license);
        }
    }
}
