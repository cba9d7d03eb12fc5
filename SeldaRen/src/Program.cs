/*
 * Starts the web host. It reads configuration from the command-line arguments, sets up Serilog,
 * roots content and static files at the executable's directory and sizes the request body limit.
 * It then configures IIS and Kestrel, lets EvvovioStartup register services and the pipeline,
 * backs up the settings files in release builds and runs the app. Any exception during startup or
 * while running is logged as fatal, through a fallback file log if the configured logger cannot
 * write fatal events, and the process exits with code -1.
 */
namespace SeldaRen
{
  using System;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using Configuration;
  using Core.Configuration;
  using Core.Extensions;
  using Core.Logging;
  using Extensions;
  using Microsoft.AspNetCore.Builder;
  using Microsoft.AspNetCore.Hosting;
  using Microsoft.Extensions.Configuration;
  using Microsoft.Extensions.DependencyInjection;
  using Serilog;
  using Serilog.Events;

  public static class Program
  {
    private const string SerilogPath = @"%ALLUSERSPROFILE%\Evvovio\Log\SeldaRen.log";

    [SuppressMessage("Maintainability", "CA1502:Method is too complex.", Justification = "Temporär")]
    public static void Main(string[] args)
    {
      try
      {
        var configurationReader = new ConfigurationReader().UseEntryAssemblyName().FromArgs(args);
        var configuration = configurationReader.ReadConfiguration();
        // Logging is set up first so that later startup failures reach the configured sinks.
        Log.Logger = InitLogging(configuration);

        var assemblyPath = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location)?.FullName;
        var webApplicationOptions = new WebApplicationOptions();
        if (!string.IsNullOrEmpty(assemblyPath))
        {
          webApplicationOptions = new WebApplicationOptions()
          {
            // https://stackoverflow.com/a/50987166/3520415
            ContentRootPath = assemblyPath,
            WebRootPath = assemblyPath + @"\wwwroot",
          };
        }

        // The default limit is 100 MiB (104,857,600 bytes); a larger maxAllowedContentLength from
        // web.config raises it for Kestrel, and a smaller one does not lower it.
        var maxRequestSize = 1024 * 1024 * 100;
        var iisMaxRequestSize = GetMaxAllowedContentLengthFromWebConfig();
        if (iisMaxRequestSize is not null && iisMaxRequestSize > maxRequestSize)
        {
          maxRequestSize = iisMaxRequestSize.Value;
        }

        WebApplicationBuilder webApplicationBuilder = WebApplication.CreateBuilder(webApplicationOptions);
        webApplicationBuilder.Configuration.AddConfiguration(configuration);
        webApplicationBuilder.Logging.AddSerilog(dispose: false);
        webApplicationBuilder.Services.Configure<IISOptions>(iis => iis.AutomaticAuthentication = false);
        webApplicationBuilder.Services.Configure<IISServerOptions>(iis =>
        {
          iis.AutomaticAuthentication = false;
          // The IIS server limit takes the web.config value as it is, even when it is below the
          // 100 MiB used for Kestrel, and keeps its own default when web.config gives no value.
          if (iisMaxRequestSize is not null) iis.MaxRequestBodySize = iisMaxRequestSize;
        });
        webApplicationBuilder.WebHost.ConfigureKestrel(kestrelServerOptions =>
        {
          kestrelServerOptions.Configure(configuration.GetSection("Kestrel"));
          kestrelServerOptions.HandleCertificate(configuration);
          kestrelServerOptions.Limits.MaxRequestBodySize = maxRequestSize;
        });

        var evvovioStartup = new EvvovioStartup(configuration);
        evvovioStartup.ConfigureServices(webApplicationBuilder.Services);

        var app = webApplicationBuilder.Build();
        // Services must be registered before Build and the pipeline configured on the built app,
        // so these steps keep this order.
        evvovioStartup.Configure(app);

        // The backup runs before app.Run blocks; in builds without the RELEASE symbol the whole
        // call is removed.
        BackupJsonConfig(configurationReader, configuration);

        app.Run();
      }
      catch (Exception ex)
      {
        var logger = Log.Logger;
        // Serilog's default logger is silent and reports no level as enabled, so a failure before
        // InitLogging is still written to the fallback file.
        if (!logger.IsEnabled(LogEventLevel.Fatal))
        {
          var serilogPath = LogPath.ResolveVariableLogPath(SerilogPath);

          logger = new LoggerConfiguration()
            .WriteTo
            .File(
              serilogPath,
              LogEventLevel.Verbose,
              "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
              CultureInfo.InvariantCulture)
            .CreateLogger();
        }

        logger.Fatal(ex, "Startup Fehler");
        Environment.Exit(-1);
      }
    }

    /// <summary>
    /// Returns the value of the IIS maxAllowedContentLength setting from the web.config file.
    /// </summary>
    private static int? GetMaxAllowedContentLengthFromWebConfig()
    {
      // The relative path is resolved against the process's current directory, not the
      // executable's directory.
      if (!File.Exists(@".\web.config"))
      {
        return null;
      }

      var doc = new System.Xml.XmlDocument();
      doc.Load(@".\web.config");
      var maxAllowedContentLength = doc.SelectSingleNode(@"//configuration/location/system.webServer/security/requestFiltering/requestLimits")?.Attributes?["maxAllowedContentLength"]?.Value;
      // A missing file, element or attribute, or a value that does not parse as int (for example
      // one above 2,147,483,647), yields null.
      return int.TryParse(maxAllowedContentLength, out var maxAllowedContentLengthInt) ? maxAllowedContentLengthInt : null;
    }

    [Conditional("RELEASE")]
    private static void BackupJsonConfig(ConfigurationReader reader, IConfigurationRoot configuration)
    {
      var localMode = configuration.GetValue<bool>(ServerConfiguration.IsLocalMode);
      if (!localMode)
      {
        var serilogPath = LogPath.ResolveVariableLogPath(SerilogPath);
        var serilogDirectory = Path.GetDirectoryName(serilogPath);
        var dateTimeString = DateTime.Now.ToString("yyyy-MM-ddTHH.mm.ss", CultureInfo.InvariantCulture);
        var settingsPaths = new[] { reader.BaseSettingsPath, reader.SettingsPath, reader.MachineSettingsPath };
        foreach (var settingsPath in settingsPaths)
        {
          if (string.IsNullOrWhiteSpace(settingsPath))
            continue;

          var settingsFileWithoutExtension = Path.GetFileNameWithoutExtension(settingsPath);
          var settingsFileExtension = Path.GetExtension(settingsPath);
          // For example, settings.json is copied to the log directory as
          // settings.<yyyy-MM-ddTHH.mm.ss>.json; File.Copy does not overwrite, so an existing file
          // of that name raises an error.
          var backupFile = Path.Combine(serilogDirectory, $"{settingsFileWithoutExtension}.{dateTimeString}{settingsFileExtension}");
          // When the settings path is absolute, Path.Combine ignores SettingsDirectory.
          var actualFile = Path.Combine(reader.SettingsDirectory, settingsPath);

          try
          {
            File.Copy(actualFile, backupFile);
          }
          catch (Exception ex) when (ex.IsFileSystemException())
          {
            // File-system errors are logged and the loop moves on to the next file; other
            // exceptions propagate to the catch in Main.
            Log.Logger.ForCurrentClass().Error(ex, $"Error bei Backup der Configs.json [{settingsPath}].");
          }
        }
      }
    }

    private static SwitchableLogger InitLogging(IConfigurationRoot configuration)
    {
      // Log and Log Level help
      // https://github.com/serilog/serilog/wiki/Configuration-Basics
      // https://github.com/serilog/serilog/wiki/Formatting-Output
      if (!Enum.TryParse(
            Environment.GetCommandLineArgs()
              .FirstOrDefault(
                a => a.StartsWith(@"-defaultLogLevel:", StringComparison.InvariantCultureIgnoreCase))
              ?.Substring(17), true, out LogEventLevel defaultLogLevel))
      {
        // Used when no -defaultLogLevel: argument is given or its value is not a LogEventLevel
        // name or number. Substring(17) strips the 17-character prefix, so -defaultLogLevel:debug
        // parses case-insensitively to Debug.
        defaultLogLevel = LogEventLevel.Information;
      }

      // Hands the chosen level and SerilogPath to the builder as fallback values alongside the
      // configuration.
      return new ReloadableLoggerConfiguration()
        .UseFallbackPath(SerilogPath)
        .UseFallbackLogLevel(defaultLogLevel)
        .UseConfiguration(configuration)
        .CreateLogger();
    }

  }
}
