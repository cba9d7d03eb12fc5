using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Reflection;

namespace Evvovio.Core.Logging
{
    /// <summary>
    /// Works by reading private LoggerConfiguration fields through reflection; if those fields are
    /// missing, both lookups yield null.
    /// </summary>
    public static class LoggerConfigurationExtensions
    {
        // Reflection to enable the setting of minimum logging level at runtime using the name of the proprty
        private static readonly FieldInfo? MinimumField = typeof(LoggerConfiguration).GetField("_minimumLevel", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Holds the level switch when the configuration uses a LoggingLevelSwitch.
        /// </summary>
        private static readonly FieldInfo? LogLevelSwitchField = typeof(LoggerConfiguration).GetField("_levelSwitch", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Ensures that the minimum logging level is be set: Does not override IF SET to a greater MINIMUM LEVEL IMPORTANCE.
        /// Sets the minimum logging level or overrides IF NOT SET or SET to a smaller MINIMUM LEVEL IMPORTANCE. 
        /// </summary>
        /// <param name="loggerConfiguration">The logger configuration on which the minimum level should be ensured.</param>
        /// <param name="minimumLevel">Minimum level importance</param>
        /// <returns>The logger configuration with the ensured minimum logging level.</returns>
        public static LoggerConfiguration EnsureMinimumLevel(this LoggerConfiguration loggerConfiguration, LogEventLevel minimumLevel)
        {
            _ = ArgumentGuard.ThrowIfNull(loggerConfiguration);

            // Checks if serilog is initialized with LoggingLevelSwitch variable type: https://github.com/serilog/serilog/wiki/Configuration-Basics#overriding-minimum-levels
            // Other possible types: https://serilog.net/documentation/miscellaneous/levelswitch.html
            if (LogLevelSwitchField?.GetValue(loggerConfiguration) is LoggingLevelSwitch levelSwitch)
            {
                // Lower LogEventLevel values are more verbose, so the level is only ever lowered;
                // example: Warning with Debug requested becomes Debug.
                if (levelSwitch.MinimumLevel > minimumLevel)
                {
                    levelSwitch.MinimumLevel = minimumLevel;
                }
            }
            else
            {
                // When the field lookup fails, currentLevel is null and the level is always set.
                var currentLevel = (LogEventLevel?)MinimumField?.GetValue(loggerConfiguration);
                if (!currentLevel.HasValue || currentLevel.Value > minimumLevel)
                {
                    _ = loggerConfiguration.MinimumLevel.Is(minimumLevel);
                }
            }

            return loggerConfiguration;
        }
    }
}
