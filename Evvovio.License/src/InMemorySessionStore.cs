/*
 * Keeps license sessions in memory, each with the module ids it uses and a last-activity time, and
 * treats a session as expired once that time is older than SessionTimeout. A recurring task
 * registered in the constructor removes expired sessions under the write lock. UpdateTimestamp and
 * HasModule take the read lock. AddModule, RemoveModule, RemoveSession and GetSessionCount take no
 * lock themselves; Lock hands out the write lock for callers to hold around them.
 */
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.RecurringTasks;

namespace Evvovio.License
{
    public sealed class InMemorySessionStore : ISessionStore
    {
        private readonly ReaderWriterLockSlim readerWriterLock = new();
        private readonly Dictionary<string, Session> sessions = new();

        public InMemorySessionStore(
            IRecurringTaskService recurringTaskService,
            TimeSpan? timeout = default)
        {
            // The sweep interval is fixed from this value; for example, 2 minutes gives a sweep
            // every minute. Changing SessionTimeout later changes the expiry test but not that
            // interval.
            SessionTimeout = timeout ?? TimeSpan.FromMinutes(2);

            ArgumentGuard.ThrowIfNull(recurringTaskService, nameof(recurringTaskService));
            recurringTaskService.AddTask(new RecurringTask(RemoveExpired, new IntervalRecurrence(SessionTimeout / 2)));
        }

        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(2);
        
        /// <summary>
        /// Creates the session on first use and refreshes its time; it returns true in every case.
        /// </summary>
        public bool AddModule(string sessionId, int moduleId, IDisposable lockObject)
        {
            if (!sessions.TryGetValue(sessionId, out var session))
            {
                session = new Session { SessionId = sessionId };
                sessions[sessionId] = session;
            }
            session.Timestamp = DateTime.UtcNow;
            session.Modules.Add(moduleId);
            return true;

        }

        public void RemoveModule(string sessionId, int moduleId)
        {
            if (sessions.TryGetValue(sessionId, out var session))
            {
                session.Timestamp = DateTime.UtcNow;
                session.Modules.Remove(moduleId);
            }
        }

        public void RemoveSession(string sessionId)
        {
            sessions.Remove(sessionId);
        }

        public void UpdateTimestamp(string sessionId)
        {
            // The read lock keeps RemoveExpired from changing the dictionary during the lookup.
            using (readerWriterLock.ReadLock())
            {
                if (sessions.TryGetValue(sessionId, out var session))
                {
                    session.Timestamp = DateTime.UtcNow;
                }
            }
        }

        public int GetSessionCount(int moduleId)
        {
            // Expired sessions not yet swept are left out by the time test, so counts stay right
            // between sweeps.
            var timeout = DateTime.UtcNow - SessionTimeout;
            return sessions.Values.Count(x => x.Timestamp > timeout && x.Modules.Contains(moduleId));
        }

        public bool HasModule(string sessionId, int moduleId)
        {
            using (readerWriterLock.ReadLock())
            {
                var timeout = DateTime.UtcNow - SessionTimeout;
                return sessions.TryGetValue(sessionId, out var session) &&
                       session.Timestamp > timeout &&
                       session.Modules.Contains(moduleId);
            }
        }

        /// <summary>
        /// Returns a handle that releases the write lock. Dispose it exactly once, on the same
        /// thread, since ReaderWriterLockSlim ties a write lock to the thread that took it.
        /// </summary>
        public IDisposable Lock()
        {
            readerWriterLock.EnterWriteLock();
            return new LockReleaser(readerWriterLock);
        }

        public void Dispose()
        {
            readerWriterLock.Dispose();
        }


        private void RemoveExpired()
        {
            var timeout = DateTime.UtcNow - SessionTimeout;
            using (readerWriterLock.WriteLock())
            {
                sessions.Remove(x => x.Value.Timestamp < timeout);
            }
        }

        private sealed class LockReleaser : IDisposable
        {
            private readonly ReaderWriterLockSlim readerWriterLock;

            public LockReleaser(ReaderWriterLockSlim readerWriterLock)
            {
                this.readerWriterLock = readerWriterLock;
            }


            public void Dispose()
            {
                readerWriterLock.ExitWriteLock();
            }
        }
    }
}
