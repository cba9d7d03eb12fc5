namespace Evvovio.License
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A session of a license client and the floating modules it holds.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) the session was last seen.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets the modules held by the session.
        /// </summary>
        public ICollection<int> Modules { get; } = new HashSet<int>();
    }
}
