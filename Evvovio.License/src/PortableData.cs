namespace Evvovio.License
{
    using System;

    /// <summary>
    /// The data of a portable license.
    /// </summary>
    public class PortableData
    {
        /// <summary>
        /// Gets or sets the creation date in UTC.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the local key of the workstation the license is bound to.
        /// </summary>
        public string LocalKey { get; set; }
    }
}
