/*
 * Stores licence state as Base64-encoded rows in a single table and tells the kinds apart by a
 * fixed three-byte header on the decoded data. Each getter opens a short-lived data context, finds
 * the first row whose text starts with the matching prefix, and passes the decoded bytes to
 * base-class helpers for parsing. Setters build the bytes with base helpers and save them.
 * Terminals use optimistic locking: LockTerminals records the row version, and SetTerminals writes
 * only if that version is unchanged. A per-instance dictionary caches the terminals last read or
 * written.
 */
using System.Collections.Concurrent;

using Evvovio.Authorization.Server;
using Evvovio.License;
using Evvovio.Data;
using Evvovio.Data.Extensions;

using Microsoft.Extensions.Caching.Memory;

namespace SeldaRen.License;

internal class LicenseStore : LicenseStoreBase
{
    /// <summary>
    /// Three bytes encode to exactly four Base64 characters with no padding. A StartsWith on the
    /// stored text is therefore the same as comparing the first three decoded bytes.
    /// </summary>
    private static readonly string ExpirationPrefix = Convert.ToBase64String([0x02, 0x00, 0x00]);
    private static readonly string TimestampPrefix = Convert.ToBase64String([0x01, 0x00, 0x00]);
    private static readonly string StampPrefix = Convert.ToBase64String([0x05, 0x00, 0x00]);
    private static readonly string TerminalPrefix = Convert.ToBase64String([0x03, 0x00, 0x00]);

    private readonly IDataContextFactory dataContextFactory;

    /// <summary>
    /// Keyed by terminal number and replaced as a whole whenever terminals are loaded from or saved
    /// to the database.
    /// </summary>
    private Dictionary<int, Terminal> terminalCache = new Dictionary<int, Terminal>();

    public LicenseStore(IDataContextFactory dataContextFactory)
    {
        this.dataContextFactory = dataContextFactory;
    }

    public override DateTime? GetExpirationDate()
    {
        using var dataContext = dataContextFactory.CreateContext();
        dataContext.DisableLazyLoadingTemporary();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(ExpirationPrefix));
        // With no stored row the result is null, not a default date.
        return entry == null ? null : GetExpirationDate(Convert.FromBase64String(entry.Data));
    }

    public override ulong GetStamp()
    {
        using var dataContext = dataContextFactory.CreateContext();
        dataContext.DisableLazyLoadingTemporary();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(StampPrefix));
        // The first call creates and saves a stamp row, so later calls read that same persisted
        // row.
        if (entry == null)
        {
            entry = dataContext.Create<ILicenseStoreEntry>();
            entry.Data = Convert.ToBase64String(CreateStampEntry());
            dataContext.SaveChanges();
        }
        return GetStamp(Convert.FromBase64String(entry.Data));
    }

    public override Terminal GetTerminal(int terminalNumber, string localKey)
    {
        // A cache hit counts only if the local key also matches. Otherwise the terminals are
        // reloaded, which also refreshes the cache.
        if (terminalCache.TryGetValue(terminalNumber, out var terminal) && terminal.LocalKey == localKey)
        {
            return terminal;
        }

        // Returns null when no terminal has both the number and the key.
        return GetTerminals().FirstOrDefault(x => x.Number == terminalNumber && x.LocalKey == localKey);
    }

    public override ICollection<Terminal> GetTerminals()
    {
        using var dataContext = dataContextFactory.CreateContext();
        dataContext.DisableLazyLoadingTemporary();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(TerminalPrefix));
        if (entry == null)
        {
            // The cache is left unchanged when no terminal row exists.
            return Array.Empty<Terminal>();
        }
        var terminals = GetTerminals(Convert.FromBase64String(entry.Data));
        terminalCache = terminals.ToDictionary(x => x.Number);
        return terminals;
    }

    public override DateTime? GetTimestamp()
    {
        using var dataContext = dataContextFactory.CreateContext();
        dataContext.DisableLazyLoadingTemporary();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(TimestampPrefix));
        return entry == null ? null : GetTimestamp(Convert.FromBase64String(entry.Data));
    }

    public override IDisposable LockTerminals()
    {
        using var dataContext = dataContextFactory.CreateContext();
        dataContext.DisableLazyLoadingTemporary();
        // Only the version is captured. The context is disposed before returning, so the lock
        // holds no database resource. A missing row gives a null version, which SetTerminals
        // accepts only while the row is still missing.
        var row = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(TerminalPrefix));
        return new TerminalLock
        {
            Guid = row?.RowVersion
        };
    }

    public override void SetExpirationDate(DateTime? expirationDate)
    {
        using var dataContext = dataContextFactory.CreateContext();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(ExpirationPrefix));
        // A null date deletes the stored row; a value creates the row or overwrites it.
        if (expirationDate != null)
        {
            if (entry == null)
            {
                entry = dataContext.Create<ILicenseStoreEntry>();
            }
            entry.Data = Convert.ToBase64String(CreateExpirationDateEntry(expirationDate.Value));
            dataContext.SaveChanges();
        }
        else if (entry != null)
        {
            dataContext.Delete(entry);
            dataContext.SaveChanges();
        }
    }

    public override bool SetTerminals(ICollection<Terminal> terminals, IDisposable lockObject)
    {
        if (lockObject is not TerminalLock terminalLock)
        {
            throw new ArgumentException("Invalid lock object", nameof(lockObject));
        }
        using var dataContext = dataContextFactory.CreateContext();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(TerminalPrefix));
        var version = entry?.RowVersion;
        // The row changed or appeared after LockTerminals ran. For example, the lock saw no row
        // (null) but a row now exists with some version, so the caller's snapshot is stale and
        // nothing is written.
        if (version != terminalLock.Guid)
        {
            return false;
        }

        entry ??= dataContext.Create<ILicenseStoreEntry>();
        entry.Data = Convert.ToBase64String(CreateTerminalsEntry(terminals));
        // A new version makes any other lock taken against the previous version fail this
        // comparison.
        entry.RowVersion = Guid.NewGuid();
        try
        {
            dataContext.SaveChanges();
            // The cache is updated only after the save succeeds.
            terminalCache = terminals.ToDictionary(x => x.Number);
            return true;
        }
        catch (DataSaveConcurrencyException)
        {
            return false;
        }
    }

    public override void SetTimestamp()
    {
        using var dataContext = dataContextFactory.CreateContext();
        var entry = dataContext.Query<ILicenseStoreEntry>().FirstOrDefault(x => x.Data.StartsWith(TimestampPrefix));
        if (entry == null)
        {
            entry = dataContext.Create<ILicenseStoreEntry>();
        }
        // Overwrites the timestamp row with a freshly built entry, creating the row on first use.
        entry.Data = Convert.ToBase64String(CreateTimestampEntry());
        dataContext.SaveChanges();
    }

    private sealed class TerminalLock : IDisposable
    {
        public Guid? Guid { get; init; }

        public void Dispose()
        {
        }
    }
}
