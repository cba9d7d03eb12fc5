namespace Evvovio.License
{
    using System.Collections.Generic;

    /// <summary>
    /// A licensed module. Counts left null fall back on the base module (id 0).
    /// </summary>
    public class LicenseModule
    {
        /// <summary>
        /// Gets or sets the module identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the number of floating licenses.
        /// </summary>
        public int? FloatingLicenses { get; set; }

        /// <summary>
        /// Gets or sets the number of workstation licenses.
        /// </summary>
        public int? WorkstationLicenses { get; set; }

        /// <summary>
        /// Gets or sets the terminals allowed to use the module; empty allows all.
        /// </summary>
        public IList<int> Terminals { get; set; } = new List<int>();
    }
}
