/*
 * Builder that produces one SwitchableLogger and rebuilds the logger inside it whenever the
 * supplied configuration reports a change. The Use* methods only record settings; CreateLogger and
 * ReloadLogger both call CreateLoggerInternal, which either configures the root directly or splits
 * events between the in-memory buffer and a second sub-logger. ConfigureLogger reads the "Serilog"
 * section and falls back to a monthly rolling file plus levels from "Logging:MinimumLevel" when
 * that section is missing or reading it throws. Registered additional configuration actions run on
 * every build, after either path.
 */
using Evvovio.Core.Configuration;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Reloadable logger configuration.
    /// </summary>
    public sealed class ReloadableLoggerConfiguration
    {
        private string? fallbackpath;
        private IConfiguration? configuration;

        /// <summary>
        /// Layout of the fallback file; ThreadId is filled by the thread-id enricher added
        /// alongside the file sink.
        /// </summary>
        private readonly string fallbackTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] ({SourceContext:l}, ThreadId:{ThreadId}) {Message:lj} {NewLine}{Exception}";
        private bool isFallbackApplied;
        /// <summary>
        /// Null, or a value of zero or less, builds the logger without the in-memory buffer.
        /// </summary>
        private int? inMemorySize;
        private LogEventLevel fallbackLogLevel = LogEventLevel.Information;

        /// <summary>
        /// Run on every build, each time after the Serilog section or the fallback has been
        /// applied.
        /// </summary>
        private List<Action<IConfiguration, LoggerConfiguration>> additionalConfigurations = new();
        private SwitchableLogger switchableLogger = new();

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        private IConfiguration? Configuration
        {
            get => configuration;
            set
            {
                configuration = value;
                // ReloadLogger is passed as the change callback, so a configuration change
                // rebuilds the logger.
                configuration?.RegisterOnChangeCallback(ReloadLogger);
            }
        }

        /// <summary>
        /// Reloads the logger configuration.
        /// </summary>
        public void ReloadLogger()
        {
            // Disable currently used logger
            switchableLogger.Set(Serilog.Core.Logger.None, true);

            // Set newly configured logger and clear in-memory logs
            switchableLogger.Set(CreateLoggerInternal(), true);

            if (isFallbackApplied)
            {
                // The flag is only set when a fallback path exists, which the null-forgiving
                // operator relies on; the message goes to the static Serilog logger.
                Serilog.Log.Logger.Warning("Error occured during Logger Construction. Fallbacklogger was applied at: " + Environment.ExpandEnvironmentVariables(fallbackpath!));
                isFallbackApplied = false;
            }
        }

        /// <summary>
        /// Adds an additional configuration action which gets executed after initial Logger (incl. configuration) was created..
        /// </summary>
        /// <param name="action">The callback to apply on top of already set configuration.</param>
        /// <returns>The reloadable logger builder.</returns>
        public ReloadableLoggerConfiguration AdditionalConfiguration(Action<IConfiguration, LoggerConfiguration> action)
        {
            additionalConfigurations.Add(action);
            return this;
        }

        /// <summary>
        /// Builder for a serilog app configuration.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>The reloadable logger builder.</returns>
        public ReloadableLoggerConfiguration UseConfiguration(IConfiguration config)
        {
            _ = ArgumentGuard.ThrowIfNull(config);

            Configuration = config;

            return this;
        }

        public ReloadableLoggerConfiguration UseInMemoryBuffer(int? size)
        {
            inMemorySize = size;

            return this;
        }

        /// <summary>
        /// Builder for a serilog fallback configuration.
        /// </summary>
        /// <param name="fallbackpath">The fallback path.</param>
        /// <returns>The reloadable logger builder.</returns>
        public ReloadableLoggerConfiguration UseFallbackPath(string fallbackpath)
        {
            _ = ArgumentGuard.ThrowIfNullOrEmpty(fallbackpath);

            this.fallbackpath = fallbackpath;

            return this;
        }

        public ReloadableLoggerConfiguration UseFallbackLogLevel(LogEventLevel fallbackLogLevel)
        {
            this.fallbackLogLevel = fallbackLogLevel;
            return this;
        }

        /// <summary>
        /// Create the switchable serilog serviceinstance.
        /// </summary>
        /// <returns>Switchable serilog logger reference</returns>
        public SwitchableLogger CreateLogger()
        {
            // Does not report or clear the fallback flag, so a fallback taken here is reported by
            // the next ReloadLogger.
            switchableLogger.Set(CreateLoggerInternal(), false);

            return switchableLogger;
        }

        /// <summary>
        /// Walks the section tree recursively and is true if any value equals "Verbose" exactly;
        /// "verbose" in lower case does not match.
        /// </summary>
        private static bool HasVerboseLevel(IConfigurationSection? section)
        {
            if (section == null)
            {
                return false;
            }

            if (section.Value == "Verbose")
            {
                return true;
            }

            return section.GetChildren().Any(HasVerboseLevel);
        }

        private ILogger CreateLoggerInternal()
        {
            var logConfig = new LoggerConfiguration();

            // Use Serilog
            if (inMemorySize is > 0)
            {
                // For settingsfucj we read from all sources (appsettings.json and/or app.config(netcore))
                // Either when set to verbose with MS or serilog config we need to configure a in memory sink with minimum of debug level.
                var level = HasVerboseLevel(configuration?.GetSection("Logging")) || HasVerboseLevel(configuration?.GetSection("Serilog")) || fallbackLogLevel == LogEventLevel.Verbose ? LogEventLevel.Verbose : LogEventLevel.Debug;

                // The root level bounds what both sub-loggers can see, so it is lowered to Verbose
                // only when some configuration asks for it; otherwise Verbose events are dropped
                // here.
                logConfig.MinimumLevel.Is(level);

                // The buffer branch keeps Debug and above, e.g. with a size of 200 it holds
                // Debug-or-higher lines in memory while Verbose lines bypass the buffer.
                logConfig.WriteTo.Logger(w => w.MinimumLevel.Is(LogEventLevel.Debug).WriteTo.BufferedInMemory(inMemorySize.Value, outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}", formatProvider: CultureInfo.CurrentCulture), LogEventLevel.Verbose);
                // The second branch gets the regular Serilog or fallback configuration on its own
                // sub-logger.
                logConfig.WriteTo.Logger(ConfigureLogger, LogEventLevel.Verbose);
            }
            else
            {
                // Without a buffer the regular configuration is applied to the root configuration
                // itself.
                ConfigureLogger(logConfig);
            }

            return logConfig.CreateLogger();
        }

        private void ConfigureLogger(LoggerConfiguration loggerConfiguration)
        {
            if (Configuration != null && Configuration.GetSection("Serilog").Exists())
            {
                try
                {
                    // Any exception while reading the Serilog section switches to the fallback
                    // configuration on the same LoggerConfiguration.
                    _ = loggerConfiguration.ReadFrom.Configuration(Configuration);
                }
                catch (Exception)
                {
                    _ = UseFallbackLogger(loggerConfiguration, configuration);
                }
            }
            else
            {
                _ = UseFallbackLogger(loggerConfiguration, configuration);
            }

            foreach (var addConfig in additionalConfigurations)
            {
                addConfig(this.configuration, loggerConfiguration);
            }
        }

        private LoggerConfiguration UseFallbackLogger(LoggerConfiguration loggerConfiguration, IConfiguration? configuration)
        {
            // Without a fallback path no file sink is added here and only the minimum levels are
            // set.
            if (!string.IsNullOrEmpty(fallbackpath))
            {
                this.isFallbackApplied = true;

                var resolvedPath = LogPath.ResolveVariableLogPath(fallbackpath!);

                // The path is expanded by LogPath; files roll monthly, each capped at
                // 1,073,741,824 bytes (1 GiB), and 12 files are retained.
                loggerConfiguration = loggerConfiguration
                    .Enrich.FromLogContext()
                    .Enrich.WithThreadId()
                    .WriteTo.File(resolvedPath, outputTemplate: this.fallbackTemplate, formatProvider: CultureInfo.InvariantCulture, fileSizeLimitBytes: 1_073_741_824, rollingInterval: RollingInterval.Month, retainedFileCountLimit: 12);
            }

            SetLogLevel(loggerConfiguration, configuration);

            return loggerConfiguration;
        }

        private void SetLogLevel(LoggerConfiguration loggerConfiguration, IConfiguration? configuration)
        {
            // Reads Logging:MinimumLevel; when it is absent, fallbackLogLevel alone applies,
            // Information by default.
            var logLevelSection = configuration?.GetSection("Logging")?.GetSection("MinimumLevel");
            if (logLevelSection == null || !logLevelSection.Exists())
            {
                _ = loggerConfiguration.MinimumLevel.Is(this.fallbackLogLevel);
                return;
            }

            var defaultLevelSetting = logLevelSection.GetSection("Default")?.Value;
            // A missing or unparseable Default, e.g. "Loud", also falls back to fallbackLogLevel;
            // parsing here is case-sensitive.
            if (!string.IsNullOrEmpty(defaultLevelSetting) && Enum.TryParse<LogEventLevel>(defaultLevelSetting, out var defaultLevel))
            {
                _ = loggerConfiguration.MinimumLevel.Is(defaultLevel);
            }
            else
            {
                _ = loggerConfiguration.MinimumLevel.Is(this.fallbackLogLevel);
            }

            // Each parseable child of Override sets a per-source level, e.g. Override:Microsoft =
            // "Error" raises the minimum for sources starting with Microsoft; unparseable children
            // are skipped.
            foreach (var overrideSection in logLevelSection.GetSection("Override").GetChildren())
            {
                if (Enum.TryParse<LogEventLevel>(overrideSection.Value, out var ovverrideLevel))
                {
                    _ = loggerConfiguration.MinimumLevel.Override(overrideSection.Key, ovverrideLevel);
                }
            }
        }
    }
}
