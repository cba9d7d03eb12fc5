namespace Evvovio.License.Attributes
{
    using System;

    /// <summary>
    /// Marks an enum value as a license module with its name and code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LicenseModuleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseModuleAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the module.</param>
        /// <param name="code">The code of the module.</param>
        public LicenseModuleAttribute(string name, string code)
        {
            this.Name = name;
            this.Code = code;
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the code of the module.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Gets or sets a regular expression for the addition to the code.
        /// </summary>
        public string AdditionRegex { get; set; }
    }
}
