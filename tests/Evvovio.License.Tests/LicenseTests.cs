/*
 * Tests how LicenseServerService judges licences over an in-memory licence store, and tests the
 * store, the customer key and the session store on their own. Judge wires the service to a
 * MemoryStore, a customer key derived from the path "db" and that store, a session store and a
 * fixed answer about new installations. It then validates whatever licence JSON it was given. The
 * theory builds one licence per case from JSON fragments and prepares the store to match, so each
 * case differs from the valid setup in the input it names.
 */
using System.Security.Cryptography;
using System.Text;
using Evvovio.Core.RecurringTasks;

namespace Evvovio.License.Tests;

public class LicenseTests
{
    // Keeps each entry under its first byte, the prefix, as the server's store finds its rows.
    private sealed class MemoryStore : LicenseStoreBase
    {
        /// <summary>
        /// One entry per prefix: Put overwrites any entry with the same first byte.
        /// </summary>
        private readonly Dictionary<byte, byte[]> entries = new();

        public override void SetTimestamp() => Put(CreateTimestampEntry());

        public override void SetExpirationDate(DateTime? expirationDate)
        {
            if (expirationDate == null)
            {
                entries.Remove((byte)LicensePrefix.ExpirationDate);
            }
            else
            {
                Put(CreateExpirationDateEntry(expirationDate.Value));
            }
        }

        /// <summary>
        /// The stamp is created on the first request and then kept, so the customer key stays
        /// stable for one store but differs between stores.
        /// </summary>
        public override ulong GetStamp()
        {
            if (!entries.ContainsKey((byte)LicensePrefix.Stamp))
            {
                Put(CreateStampEntry());
            }

            return GetStamp(entries[(byte)LicensePrefix.Stamp]);
        }

        public override DateTime? GetTimestamp() => entries.TryGetValue((byte)LicensePrefix.Timestamp, out var e) ? GetTimestamp(e) : null;

        public override DateTime? GetExpirationDate() => entries.TryGetValue((byte)LicensePrefix.ExpirationDate, out var e) ? GetExpirationDate(e) : null;

        public override ICollection<Terminal> GetTerminals() => entries.TryGetValue((byte)LicensePrefix.Terminals, out var e) ? GetTerminals(e) : new List<Terminal>();

        /// <summary>
        /// The lock object is ignored and the write always reports success.
        /// </summary>
        public override bool SetTerminals(ICollection<Terminal> terminals, IDisposable lockObject)
        {
            Put(CreateTerminalsEntry(terminals));
            return true;
        }

        public override Terminal GetTerminal(int terminalNumber, string localKey) => GetTerminals().FirstOrDefault(x => x.Number == terminalNumber && x.LocalKey == localKey);

        /// <summary>
        /// Any disposable serves as the lock here, and nothing is actually locked.
        /// </summary>
        public override IDisposable LockTerminals() => new MemoryStream();

        private void Put(byte[] entry) => entries[entry[0]] = entry;
    }

    // The tests behind the signature check: no licence here carries a valid signature.
    private sealed class SignatureAccepted : ILicenseSignatureValidator
    {
        public bool IsValid(License license) => true;
    }

    private sealed class Installation(bool isNew) : INewInstallationPlausibilityCheck
    {
        public bool IsNewInstallation() => isNew;
    }

    /// <summary>
    /// A null json skips Init, so the service validates without any licence; the service and the
    /// task service are disposed after each judgement.
    /// </summary>
    private static LicenseValidationResult Judge(string json, ILicenseSignatureValidator validator, MemoryStore store, bool newInstallation = false)
    {
        using var tasks = new RecurringTaskService();
        using var service = new LicenseServerService(validator, new CustomerKeyDatabaseCalculator("db", store), store, new InMemorySessionStore(tasks), new Installation(newInstallation), tasks);
        if (json != null)
        {
            service.Init(LicenseJsonReader.ReadLicense(new MemoryStream(Encoding.UTF8.GetBytes(json))));
        }

        return service.ValidateLicense();
    }

    /// <summary>
    /// The $$ raw string treats single braces as literal JSON and {{...}} as holes. data must end
    /// with a comma because it comes before Modules, and portableData must start with one because
    /// it follows Signature.
    /// </summary>
    private static string LicenseJson(string data, string portableData = null) =>
        $$"""{ "Data": { "CustomerName": "Kanzlei", {{data}} "Modules": [ { "Id": 0, "FloatingLicenses": 2 } ] }, "Signature": { "Hash": "AAAA" } {{portableData}} }""";

    [Fact]
    public void WithoutAValidSignature_ALicenseIsJudgedNoLicenseOrInvalidSignature()
    {
        // The validator gets the public key of a freshly created key pair, against which the
        // licence's fixed hash does not verify.
        using var rsa = RSA.Create(2048);
        var validator = new LicenseRSASignatureValidator(rsa.ToXmlString(false));
        var json = LicenseJson($"\"Created\": \"{DateTime.Today.AddDays(-1):yyyy-MM-dd}\",");

        Assert.Equal(LicenseStatus.NoLicense, Judge(null, validator, new MemoryStore()).Status);
        Assert.Equal(LicenseStatus.InvalidSignature, Judge(json, validator, new MemoryStore()).Status);
        // The PortableData object alone makes the reader return a PortableLicense.
        Assert.IsType<PortableLicense>(LicenseJsonReader.ReadLicense(new MemoryStream(Encoding.UTF8.GetBytes(LicenseJson("", ", \"PortableData\": {}")))));
    }

    [Theory]
    [InlineData("valid", LicenseStatus.IsValid)]
    [InlineData("new installation", LicenseStatus.IsValid)]
    [InlineData("expired", LicenseStatus.Expired)]
    [InlineData("portable expired", LicenseStatus.PortableLicenseExpired)]
    [InlineData("store cleared", LicenseStatus.LicenseStoreCleared)]
    [InlineData("created in the future", LicenseStatus.InvalidTimestamp)]
    [InlineData("customer code changed", LicenseStatus.CustomerCodeChanged)]
    [InlineData("temporary licence expired", LicenseStatus.TemporaryLicenseExpired)]
    public void BehindTheSignature_TheRulesJudgeTheLicense(string fall, LicenseStatus expected)
    {
        var store = new MemoryStore();
        // Without a stored timestamp the store counts as cleared (LicenseStoreCleared), unless the
        // installation is reported as new, which is judged valid.
        if (fall != "store cleared" && fall != "new installation")
        {
            store.SetTimestamp();
        }

        // "other" never equals the key the service computes from "db" and this store; all other
        // cases use exactly that key.
        var customerCode = fall.StartsWith("customer code") || fall.StartsWith("temporary") ? "other" : new CustomerKeyDatabaseCalculator("db", store).GetCustomerKey();
        // A creation date two days ahead is judged InvalidTimestamp; yesterday counts as normal.
        var created = fall == "created in the future" ? DateTime.Today.AddDays(2) : DateTime.Today.AddDays(-1);
        var validUntil = fall == "expired" ? $"\"ValidUntil\": \"{DateTime.Today.AddDays(-1):yyyy-MM-dd}\"," : "";
        // A portable part created eight days ago is judged PortableLicenseExpired; "{{" in this
        // ordinary interpolated string yields a literal brace.
        var portable = fall == "portable expired" ? $", \"PortableData\": {{ \"Created\": \"{DateTime.Today.AddDays(-8):yyyy-MM-dd}\" }}" : null;
        var json = LicenseJson($"\"CustomerCode\": \"{customerCode}\", \"Created\": \"{created:yyyy-MM-dd}\", {validUntil}", portable);
        if (fall.StartsWith("temporary"))
        {
            // A stored expiration of yesterday combined with a changed code gives
            // TemporaryLicenseExpired; with no stored expiration, the change starts a new one
            // instead.
            store.SetExpirationDate(DateTime.Today.AddDays(-1));
        }

        var result = Judge(json, new SignatureAccepted(), store, fall == "new installation");

        Assert.Equal(expected, result.Status);
        if (fall == "customer code changed")
        {
            // The first change starts a temporary licence of seven days.
            Assert.Equal(DateTime.Today.AddDays(7), store.GetExpirationDate());
        }
    }

    [Fact]
    public void LicenseStore_ReadsItsEntriesBack()
    {
        var store = new MemoryStore();
        store.SetTimestamp();
        store.SetExpirationDate(new DateTime(2030, 5, 6));
        // The lock from LockTerminals is handed straight back, as SetTerminals takes it.
        store.SetTerminals(new[] { new Terminal(new[] { 0, 3 }) { Number = 7, LocalKey = "key", Counter = 2 } }, store.LockTerminals());

        // The timestamp is stored in UTC and must fall within the last minute.
        Assert.InRange(store.GetTimestamp()!.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        Assert.Equal(new DateTime(2030, 5, 6), store.GetExpirationDate());
        var terminal = store.GetTerminal(7, "key");
        Assert.Equal(2, terminal.Counter);
        // Modules are compared sorted, so the order in which they are stored does not matter.
        Assert.Equal(new[] { 0, 3 }, terminal.Modules.Order());
        // Null removes the entry instead of storing an empty date.
        store.SetExpirationDate(null);
        Assert.Null(store.GetExpirationDate());
    }

    [Fact]
    public void CustomerKey_FollowsTheDatabasePathAndTheStoresStamp()
    {
        var store = new MemoryStore();
        var key = new CustomerKeyDatabaseCalculator("db", store).GetCustomerKey();

        // The key decodes from Base64 to 32 bytes. It changes with the path and with the store,
        // because each new MemoryStore creates its own stamp.
        Assert.Equal(32, Convert.FromBase64String(key).Length);
        Assert.Equal(key, new CustomerKeyDatabaseCalculator("db", store).GetCustomerKey());
        Assert.NotEqual(key, new CustomerKeyDatabaseCalculator("other", store).GetCustomerKey());
        Assert.NotEqual(key, new CustomerKeyDatabaseCalculator("db", new MemoryStore()).GetCustomerKey());
    }

    [Fact]
    public void SessionStore_CountsTheSessionsOfAModuleUntilTheyTimeOut()
    {
        using var tasks = new RecurringTaskService();
        // A 300 ms timeout, which the 400 ms sleep below exceeds.
        var sessions = new InMemorySessionStore(tasks, TimeSpan.FromMilliseconds(300));
        using (var lockObject = sessions.Lock())
        {
            // "a" and "b" both take module 1, so module 1 counts two sessions, and removing "b"
            // leaves one.
            sessions.AddModule("a", 1, lockObject);
            sessions.AddModule("b", 1, lockObject);
            sessions.AddModule("a", 2, lockObject);
        }

        Assert.Equal(2, sessions.GetSessionCount(1));
        Assert.True(sessions.HasModule("a", 2));
        sessions.RemoveModule("b", 1);
        Assert.Equal(1, sessions.GetSessionCount(1));

        // After the timeout, the entries are gone without any explicit removal; this step depends
        // on timing.
        Thread.Sleep(400);
        Assert.Equal(0, sessions.GetSessionCount(1));
        Assert.False(sessions.HasModule("a", 2));
    }
}
