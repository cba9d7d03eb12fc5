using Evvovio.BusinessModel;
using Evvovio.Data;
using Evvovio.Data.Extensions;
using Evvovio.License;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;

namespace SeldaRen.License
{
    /// <summary>
    /// Speichert Sitzungsdaten in der Datenbank.
    /// </summary>
    public class MultiServerSessionStore : ISessionStore
    {
        private readonly IDataContextFactory<IMailContext> dataContextFactory;

        private readonly ConcurrentDictionary<string, Session> localCache = new ConcurrentDictionary<string, Session>();

        /// <inheritdoc/>
        public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Erzeugt eine neue Instanz des <see cref="MultiServerSessionStore"/>.
        /// </summary>
        public MultiServerSessionStore(IDataContextFactory<IMailContext> dataContextFactory)
        {
            this.dataContextFactory = dataContextFactory;
            AddMissingConstraint();
            CleanDatabase();
        }

        /// <inheritdoc/>
        public bool AddModule(string sessionId, int moduleId, IDisposable lockObject)
        {
            // Only a handle returned by Lock() is accepted, because its lock row is needed below
            // as the concurrency check.
            if ((lockObject as SessionLock) is not SessionLock sessionLock)
            {
                throw new ArgumentException("Ungültiges Lock-Objekt.");
            }

            // Each call uses its own short-lived context, so nothing tracked carries over between
            // calls.
            using var context = dataContextFactory.CreateContext();

            // Reuses an existing session row, or creates one on first use; either way the
            // timestamp is refreshed.
            var session = context.Query<ISessionEntry>().FirstOrDefault(x => x.SessionId == sessionId) ?? context.Create<ISessionEntry>();
            session.SessionId = sessionId;
            session.Timestamp = DateTime.UtcNow;
            var module = context.Create<ISessionModule>();
            module.Session = session;
            module.ModuleId = moduleId;
            session.Modules.Add(module);

            // Attaching the lock row and giving it a new Guid makes SaveChanges conflict if
            // another server changed the lock since Lock() read it.
            context.Attach(sessionLock.LockEntry);
            sessionLock.LockEntry.Lock = Guid.NewGuid();

            try
            {
                // The session, the module and the new lock value are saved together, so a conflict
                // stores none of them.
                context.SaveChanges();
            }
            catch (DataSaveConcurrencyException)
            {
                // A conflict means another server won the race; the caller gets false and the
                // local cache stays unchanged.
                return false;
            }

            // The local cache is updated only after a successful save, so it never holds a module
            // the database lacks.
            var localSession = localCache.GetOrAdd(sessionId, x => new Session { SessionId = x });
            localSession.Timestamp = DateTime.UtcNow;
            localSession.Modules.Add(moduleId);
            return true;
        }

        /// <inheritdoc/>
        public int GetSessionCount(int moduleId)
        {
            using var context = dataContextFactory.CreateContext().DisableTrackingAndLazyLoading();

            // Sessions count as live only if their timestamp is newer than now minus
            // SessionTimeout; with the default of 2 minutes, a session last touched 3 minutes ago
            // is not counted.
            var timeout = DateTime.UtcNow - SessionTimeout;
            return context.Query<ISessionEntry>().Count(x => x.Timestamp > timeout && x.Modules.Any(x => x.ModuleId == moduleId));
        }

        /// <inheritdoc/>
        public bool HasModule(string sessionId, int moduleId)
        {
            var timeout = DateTime.UtcNow - SessionTimeout;

            // A fresh local hit avoids a database round trip; a miss or stale entry falls through
            // to the database, which also sees sessions from other servers.
            if (localCache.TryGetValue(sessionId, out var session) && session.Timestamp > timeout && session.Modules.Contains(moduleId))
            {
                return true;
            }

            return HasDbModule(sessionId, moduleId, timeout);
        }

        /// <inheritdoc/>
        public void RemoveModule(string sessionId, int moduleId)
        {
            // The local cache is cleared first, so this server stops reporting the module even if
            // the database delete fails.
            if (localCache.TryGetValue(sessionId, out var session))
            {
                session.Modules.Remove(moduleId);
            }

            using var context = dataContextFactory.CreateContext();

            var module = context.Query<ISessionModule>().FirstOrDefault(x => x.Session.SessionId == sessionId && x.ModuleId == moduleId);

            // A module that is not stored is ignored rather than treated as an error.
            if (module is not null)
            {
                context.Delete(module);
                context.SaveChanges();
            }
        }

        /// <inheritdoc/>
        public void RemoveSession(string sessionId)
        {
            // Removing a session that is not cached is not an error.
            _ = localCache.TryRemove(sessionId, out _);

            using var context = dataContextFactory.CreateContext();

            var query = context.Query<ISessionEntry>().FirstOrDefault(x => x.SessionId == sessionId);

            if (query is not null)
            {
                context.Delete(query);
                context.SaveChanges();
            }
        }

        /// <inheritdoc/>
        public void UpdateTimestamp(string sessionId)
        {
            // Der Timestamp wird auf dem DB-Server gesetzt, um die Zeit auf allen Systemen konstant zu halten.
            using var context = dataContextFactory.CreateContext();

            // Only when exactly one row was updated does the local cache follow; an unknown
            // session id leaves the cache untouched.
            if (((DbContext)context).Database.ExecuteSqlRaw("Update Sessions SET Timestamp = GETUTCDATE() WHERE SessionId = {0}", sessionId) == 1)
            {
                if (localCache.TryGetValue(sessionId, out var session))
                {
                    session.Timestamp = DateTime.UtcNow;
                }
            }
        }

        /// <inheritdoc/>
        public IDisposable Lock()
        {
            using var context = dataContextFactory.CreateContext();

            // The lock is a shared row in the Sessions table with the reserved id "LOCK", so all
            // servers see the same lock.
            var lockEntry = context.Query<ISessionEntry>().FirstOrDefault(x => x.SessionId == "LOCK");

            if (lockEntry is null)
            {
                lockEntry = context.Create<ISessionEntry>();
                lockEntry.SessionId = "LOCK";
                // A timestamp of DateTime.MaxValue keeps the lock row newer than any timeout, so
                // timeout-based cleanup never deletes it.
                lockEntry.Timestamp = DateTime.MaxValue;
                lockEntry.Lock = Guid.NewGuid();

                try
                {
                    context.SaveChanges();
                }
                catch (DbUpdateException)
                {
                    // Hoffentlich ist ein anderer Prozess bei diesem Versuch schneller, dann lesen
                    // wir das vorhandene Objekt aus. Schlägt das Lesen fehl, dann werfen wir die
                    // Exception erneut.

                    lockEntry = context.Query<ISessionEntry>().FirstOrDefault(x => x.SessionId == "LOCK");

                    // If another server created the row first, that row is read back and used;
                    // only if it still cannot be read is the save error rethrown.
                    if (lockEntry is null)
                    {
                        throw;
                    }
                }
            }

            // The returned handle only carries the lock row as read here; conflicts are detected
            // later, when AddModule saves.
            return new SessionLock { LockEntry = lockEntry };
        }

        private class SessionLock : IDisposable
        {
            public ISessionEntry LockEntry { get; init; }

            public void Dispose()
            { }
        }

        private bool HasDbModule(string sessionId, int moduleId, DateTime timeout)
        {
            using var context = dataContextFactory.CreateContext().DisableTrackingAndLazyLoading();

            return context.Query<ISessionEntry>()
                .FromSqlRaw("SELECT * FROM Sessions WHERE Timestamp > DATEADD(mi, 2, GETUTCDATE())")
                .Any(x => x.SessionId == sessionId && x.Timestamp > timeout && x.Modules.Any(x => x.ModuleId == moduleId));
        }

        /// <summary>
        /// Prüft, ob ein Constraint für das Timestamp-Feld fehlt und fügt es ggf. nachträglich hinzu.
        /// </summary>
        /// <remarks>
        /// Liegt der Zeitpunkt außerhalb des definierten Bereiches, so kommt das akute Problem entstehen,
        /// dass die Prüfung eventuell auf falschen Daten beruht, dass dann alte, abgelaufene Sessions
        /// wirksam bleiben könnten.
        /// Handelt es sich um eine neue Datenbank und die EF-Migrationen wurden verwendet, dann ist bereits
        /// ein Constraint vorhanden und es wird keine weitere Aktion ausgeführt. Bei einer von Hand angelegten
        /// Datenbank wird hier das Constraint nach dem Start hinzugefügt.
        /// </remarks>
        private void AddMissingConstraint()
        {
            // Runs once from the constructor, before any session is read or written.
            using var context = (DbContext)dataContextFactory.CreateContext();
            var connection = context.Database.GetDbConnection();
            var command = connection.CreateCommand();
            connection.Open();

            try
            {
                command.CommandText = "SELECT COUNT(*) FROM SYS.OBJECTS WHERE TYPE_DESC =  'DEFAULT_CONSTRAINT' AND NAME = 'DF_Sessions_Timestamp'";

                // The constraint is added only when no default constraint of this name exists yet.
                if ((int)command.ExecuteScalar() == 0)
                {
                    try
                    {
                        _ = context.Database.ExecuteSqlRaw("ALTER TABLE Sessions ADD CONSTRAINT DF_Sessions_Timestamp DEFAULT 'GETUTCDATE()' FOR Timestamp");
                    }
                    catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 1781)
                    {
                        // Wir gehen davon aus, dass der Fehler auftritt, wenn während des Anfügens
                        // in Server-anwendung gestartet wurden. Die Tabelle muss also bereits
                        // korrekt formatiert sein.
                    }
                }
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Löscht Sitzungen, die das Timeout bereits überschritten haben.
        /// </summary>
        private void CleanDatabase()
        {
            // Runs at startup so that sessions left behind by stopped servers do not count towards
            // module usage.
            using var context = dataContextFactory.CreateContext();

            var sessions = context.Query<ISessionEntry>().FromSqlRaw("SELECT * FROM Sessions WHERE Timestamp < DATEADD(mi, -2, GETUTCDATE())");
            foreach (var session in sessions)
            {
                context.Delete(session);
            }
            // A single SaveChanges deletes all expired rows together; with none found, nothing is
            // written.
            context.SaveChanges();
        }
    }
}
