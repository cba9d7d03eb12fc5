using System;

namespace Evvovio.Core.Configuration
{
    /// <summary>
    /// Defines a configuration path attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ConfigurationAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationAttribute"/> class.
        /// </summary>
        /// <param name="path">The configuration path. Paths are separated with a '\'.</param>
        public ConfigurationAttribute(string path)
        {
            // An empty path is rejected here, when the attribute is first read through reflection.
            ArgumentGuard.ThrowIfNullOrEmpty(path, nameof(path));

            this.Path = path;
        }

        /// <summary>
        /// Gets the configuration path.
        /// </summary>
        /// <value>
        /// The configuration path.
        /// </value>
        public string Path { get; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        /// <value>
        /// The default value if configuration value does not exist or is empty.
        /// </value>
        public object? DefaultValue { get; set; }
    }
}
