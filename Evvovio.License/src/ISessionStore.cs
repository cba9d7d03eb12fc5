namespace Evvovio.License
{
    using System;

    /// <summary>
    /// Stores the sessions and the floating modules they hold.
    /// </summary>
    public interface ISessionStore
    {
        /// <summary>
        /// Gets or sets the time after which a session without keep alive expires.
        /// </summary>
        TimeSpan SessionTimeout { get; set; }

        /// <summary>
        /// Adds a module to a session under a lock taken by <see cref="Lock"/>.
        /// </summary>
        bool AddModule(string sessionId, int moduleId, IDisposable lockObject);

        /// <summary>
        /// Removes a module from a session.
        /// </summary>
        void RemoveModule(string sessionId, int moduleId);

        /// <summary>
        /// Removes a session.
        /// </summary>
        void RemoveSession(string sessionId);

        /// <summary>
        /// Refreshes the timestamp of a session.
        /// </summary>
        void UpdateTimestamp(string sessionId);

        /// <summary>
        /// Gets the number of live sessions holding the module.
        /// </summary>
        int GetSessionCount(int moduleId);

        /// <summary>
        /// Determines whether the live session holds the module.
        /// </summary>
        bool HasModule(string sessionId, int moduleId);

        /// <summary>
        /// Locks the store; dispose the result to release it.
        /// </summary>
        IDisposable Lock();
    }
}
