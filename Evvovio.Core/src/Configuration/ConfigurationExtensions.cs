using System;
using System.Linq;
using Evvovio.Core.Localization;
using Microsoft.Extensions.Configuration;

namespace Evvovio.Core.Configuration
{
    /// <summary>
    /// Provides extension methods for <see cref="IConfiguration"/>.
    /// </summary>
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// The localizer for this class.
        /// </summary>
        private static readonly ILocalizationService Localizer = Evvovio.Core.Localizer.Instance;

        /// <summary>
        /// Gets a configuration value defined by an enum member with the configuration attribute.
        /// </summary>
        /// <typeparam name="T">The configuration value type.</typeparam>
        /// <param name="configuration">The configuration.</param>
        /// <param name="member">The member.</param>
        /// <returns>The configuration value or the default value defined by <see cref="ConfigurationAttribute"/>.</returns>
        /// <exception cref="System.ArgumentException">Member has no correct configuration.</exception>
        /// <exception cref="ConfigurationException">Configuration value was not found.</exception>
        public static T? GetValue<T>(this IConfiguration configuration, System.Enum member)
        {
            ArgumentGuard.ThrowIfNull(configuration, nameof(configuration));
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            // GetMember uses the enum name. A value that is not a defined member, or a combination
            // of flags, makes index 0 throw.
            var attribute = (ConfigurationAttribute?)member
                .GetType()
                .GetMember(member.ToString())[0]
                .GetCustomAttributes(typeof(ConfigurationAttribute), false)
                .FirstOrDefault();
            if (attribute == null)
            {
                throw new ArgumentException(
                    Localizer.Localize("{0} has no {1}", member, nameof(ConfigurationAttribute)),
                    nameof(member));
            }

            // For example, "A\B\C" walks the sections A and B, and reads the key C.
            var elements = attribute.Path.Split("\\");

            var section = configuration;
            foreach (var element in elements.Take(elements.Length - 1))
            {
                section = section.GetSection(element);
            }

            // Without a default value the setting is required, unless T is a Nullable<> type. A
            // missing value throws.
            if (attribute.DefaultValue == null)
            {
                var value = section.GetValue<T>(elements.Last());

                if ((value == null || !section.GetSection(elements.Last()).Exists()) && !(typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Nullable<>)))
                    throw new ConfigurationException(Localizer.Localize("Required configuration value '{0}' not found.", attribute.Path));

                return value;
            }

            try
            {
                // Value can't be automatically converted to a Uri, therefore we manually convert this special case!
                if (typeof(T) == typeof(Uri) && attribute.DefaultValue is string strUri)
                {
                    var defaultUri = new Uri(strUri);
                    return section.GetValue<T>(elements.Last(), (T)(object)defaultUri);
                }

                // The cast throws if the default's type differs from T, and the exception is
                // wrapped below. Conversion errors from the configured value are wrapped the same
                // way.
                return section.GetValue(elements.Last(), (T)attribute.DefaultValue);
            }
            catch (Exception exc)
            {
                throw new ConfigurationException(Localizer.Localize("Required configuration value '{0}' is invalid.", attribute.Path), exc);
            }
        }

        /// <summary>
        /// Gets a sub configuration from a given enum member with the configuration attribute.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="member">The member.</param>
        /// <returns>The <see cref="IConfiguration"/>, defined by the enum member with the configuration attribute.</returns>
        /// <exception cref="System.ArgumentException">Member has no correct configuration.</exception>
        /// <exception cref="ConfigurationException">Configuration value was not found.</exception>
        public static IConfiguration GetSubSection(this IConfiguration configuration, System.Enum member)
        {
            ArgumentGuard.ThrowIfNull(configuration, nameof(configuration));
            ArgumentGuard.ThrowIfNull(member, nameof(member));

            var attribute = (ConfigurationAttribute?)member
                .GetType()
                .GetMember(member.ToString())[0]
                .GetCustomAttributes(typeof(ConfigurationAttribute), false)
                .FirstOrDefault();
            if (attribute == null)
            {
                throw new ArgumentException(
                    Localizer.Localize("{0} has no {1}", member, nameof(ConfigurationAttribute)),
                    nameof(member));
            }

            var elements = attribute.Path.Split("\\");

            var section = configuration;
            // Every element is walked, including the last, so the final element is a section. A
            // missing path returns an empty section, not an error.
            foreach (var element in elements.Take(elements.Length))
            {
                section = section.GetSection(element);
            }

            return section;
        }

        /// <summary>
        /// Registers a callback method for when the configuration has changed.
        /// </summary>
        /// <param name="configuration">The configuration. Either the root <see cref="IConfigurationRoot"/> or a <see cref="IConfiguration"/> section/sub section.</param>
        /// <param name="callbackMethod">The callback method.</param>
        public static void RegisterOnChangeCallback(this IConfiguration configuration, Action callbackMethod)
        {
            ArgumentGuard.ThrowIfNull(configuration, nameof(configuration));

            // The helper instance stays alive through its registration on the reload token.
            new ChangeTokenHelper(configuration, callbackMethod);
        }

        /// <summary>
        /// A quick an crude helper class to make the callback system more usable, to avoid double callbacks.
        /// </summary>
        private class ChangeTokenHelper
        {
            private IDisposable disposable;
            private readonly Action action;
            private readonly IConfiguration config;
            private bool hasChanged;

            /// <summary>
            /// Initializes a new instance of the <see cref="ChangeTokenHelper"/> class.
            /// </summary>
            /// <param name="configuration">The configuration to observe for changes.</param>
            /// <param name="action">The method that should be executed on change.</param>
            public ChangeTokenHelper(IConfiguration configuration, Action action)
            {
                this.config = configuration;
                this.action = action;
                // Change tokens fire only once, so each callback registers a new token.
                this.disposable = config.GetReloadToken().RegisterChangeCallback(this.CallbackDebouncer, null);
            }

            /// <summary>
            /// Callbacks the debouncer.
            /// </summary>
            /// <param name="state">The state.</param>
            private void CallbackDebouncer(object? state)
            {
                // The flag alternates, so the action runs on every second reload only. This
                // absorbs double notifications for a single change.
                if (!hasChanged)
                {
                    disposable.Dispose();
                    this.action.Invoke();
                    this.disposable = this.config.GetReloadToken().RegisterChangeCallback(this.CallbackDebouncer, null);
                    this.hasChanged = !hasChanged;
                    return;
                }

                disposable.Dispose();
                this.disposable = this.config.GetReloadToken().RegisterChangeCallback(this.CallbackDebouncer, null);
                this.hasChanged = !hasChanged;
            }
        }
    }
}
