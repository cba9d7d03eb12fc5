namespace Evvovio.License
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents the internal license data.
    /// </summary>
    public class LicenseData
    {
        /// <summary>
        /// Gets or sets the name of the client application
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the customer name.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// Gets or sets the customer license text.
        /// </summary>
        public string CustomerText { get; set; }

        /// <summary>
        /// Gets or sets the customer code.
        /// </summary>
        public string CustomerCode { get; set; }

        /// <summary>
        /// Gets or sets the creation date in UTC.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the valid until date. If no value is provided,
        /// the license does not expire.
        /// </summary>
        public DateTime? ValidUntil { get; set; }

        /// <summary>
        /// Gets or sets the modules.
        /// </summary>
        public IList<LicenseModule> Modules { get; set; } = new List<LicenseModule>();

        /// <summary>
        /// Gets or sets the features.
        /// </summary>
        public IList<LicenseFeature> Features { get; set; } = new List<LicenseFeature>();
    }
}
