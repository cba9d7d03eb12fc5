namespace Evvovio.License
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Evvovio.Core.Extensions;
    using Evvovio.Core;
    using Evvovio.Core.Localization;

    /// <summary>
    /// Base class for the license store.
    /// </summary>
    public abstract class LicenseStoreBase : ILicenseStore
    {
        private static readonly ILocalizationService Localizer = Evvovio.License.Localizer.Instance;

        private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        private readonly SHA256 sha256  = SHA256.Create();

        /// <inheritdoc />
        public abstract void SetTimestamp();

        /// <inheritdoc />
        public abstract void SetExpirationDate(DateTime? expirationDate);

        /// <inheritdoc />
        public abstract ulong GetStamp();

        /// <inheritdoc />
        public abstract DateTime? GetTimestamp();

        /// <inheritdoc />
        public abstract ICollection<Terminal> GetTerminals();

        /// <inheritdoc />
        public abstract bool SetTerminals(ICollection<Terminal> terminals, IDisposable lockObject);

        /// <inheritdoc />
        public abstract DateTime? GetExpirationDate();

        /// <inheritdoc />
        public abstract Terminal GetTerminal(int terminalNumber, string localKey);

        /// <inheritdoc />
        public abstract IDisposable LockTerminals();

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Allows an object to try to free resources and perform other cleanup operations before it is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">Controls whether managed resources should be clean up or not.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.sha256.Dispose();
                this.random.Dispose();
            }
        }

        /// <summary>
        /// Creates an value for the timestamp entry.
        /// </summary>
        /// <returns>
        /// Returns the embedded data which has to be stored in the persistant tag.
        /// </returns>
        protected byte[] CreateTimestampEntry()
        {
            // the 16 bytes salt.
            var salt = this.CreateSalt();

            // shift the time.
            ulong t = (ulong)DateTime.UtcNow.Ticks;
            t = BitOperations.RotateLeft(t, 3);

            // Xor with salt and shift again.
            t ^= BitConverter.ToUInt64(salt, 0);
            t = BitOperations.RotateLeft(t, 2);

            return this.Create(LicensePrefix.Timestamp, salt, BitConverter.GetBytes(t));
        }

        /// <summary>
        /// Creates an value for the expiration date entry.
        /// </summary>
        /// <param name="expirationDate">The expiration date.</param>
        /// <returns>
        /// Returns the embedded data which has to be stored in the persistant tag.
        /// </returns>
        protected byte[] CreateExpirationDateEntry(DateTime expirationDate)
        {
            // the 16 bytes salt.
            var salt = this.CreateSalt();

            // shift the time.
            ulong t = (ulong)expirationDate.Ticks;
            t = BitOperations.RotateLeft(t, 4);

            // Xor with salt and shift again.
            t ^= BitConverter.ToUInt64(salt, 0);
            t = BitOperations.RotateLeft(t, 6);

            return this.Create(LicensePrefix.ExpirationDate, salt, BitConverter.GetBytes(t));
        }

        /// <summary>
        /// Creates an value for the terminals entry.
        /// </summary>
        /// <param name="terminals">The terminals.</param>
        /// <returns>
        /// Returns the embedded data which has to be stored in the persistant tag.
        /// </returns>
        protected byte[] CreateTerminalsEntry(IEnumerable<Terminal> terminals)
        {
            ArgumentGuard.ThrowIfNull(terminals, nameof(terminals));

            // terminal information
            var buffer = new StringBuilder();
            foreach (var terminal in terminals)
            {
                buffer.Append(CultureInfo.CurrentCulture, $"{terminal.Number}:{terminal.LocalKey}:{terminal.Counter}:{string.Join(",", terminal.Modules)};");
            }
            byte[] terminalsBytes = Encoding.UTF8.GetBytes(buffer.ToString());

            // Init salt and derive the key from it
            var salt = this.CreateSalt();
            byte[] key = new byte[salt.Length*2];
            Buffer.BlockCopy(salt, 0, key, 0, salt.Length);
            Buffer.BlockCopy(BitOperations.RotateLeft(salt, 5), 0, key, salt.Length, salt.Length);

            // perform encryption, target is written into a memory stream.
            using var aes                = CreateAes(salt, key);

#pragma warning disable CA5401 //CryptoStrem init ist an dieser Stelle OK.
            using var encryptionTarget   = new MemoryStream();
            using var encryption         = new CryptoStream(encryptionTarget, aes.CreateEncryptor(), CryptoStreamMode.Write);

            encryption.Write(terminalsBytes, 0, terminalsBytes.Length);
            encryption.FlushFinalBlock();

            byte[] encryptedValue          = encryptionTarget.ToArray();

            return this.Create(LicensePrefix.Terminals, salt, encryptedValue);
        }

        /// <summary>
        /// Creates the session entry.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>
        /// Returns the embedded data which has to be stored in the persistant tag.
        /// </returns>
        protected byte[] CreateSessionEntry(Session session)
        {
            ArgumentGuard.ThrowIfNull(session, nameof(session));

            var salt        = this.CreateSalt();
            var bytes       = Encoding.UTF8.GetBytes($"{session.Timestamp.Ticks}:{session.SessionId}:{string.Join(",", session.Modules)}");

            bytes = BitOperations.RotateLeft(bytes, 5);
            BitOperations.XorInplace(bytes, salt);
            bytes = BitOperations.RotateLeft(bytes, 1);

            return this.Create(LicensePrefix.Sessions, salt, bytes);
        }

        /// <summary>
        /// Creates the stamp entry.
        /// </summary>
        /// <returns>
        /// Returns the embedded data which has to be stored in the persistant tag.
        /// </returns>
        protected byte[] CreateStampEntry()
        {
            var random = new byte[8];
            this.random.GetNonZeroBytes(random);

            var salt = this.CreateSalt();

            random = BitOperations.RotateLeft(random, 5);
            BitOperations.XorInplace(random, salt);
            random = BitOperations.RotateLeft(random, 1);

            return this.Create(LicensePrefix.Stamp, salt, random);

        }

        /// <summary>
        /// Gets the stamp.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        /// Returns the extracted value.
        /// </returns>
        protected ulong GetStamp(byte[] entry)
        {
            ArgumentGuard.ThrowIfNull(entry, nameof(entry));

            var data = this.Extract(entry);
            var bytes = BitOperations.RotateRight(data.Value, 1);
            BitOperations.XorInplace(bytes, data.Key);
            return BitConverter.ToUInt64(BitOperations.RotateRight(bytes, 5), 0);
        }

        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        /// Returns the extracted value.
        /// </returns>
        protected DateTime GetTimestamp(byte[] entry)
        {
            ArgumentGuard.ThrowIfNull(entry, nameof(entry));

            var data = this.Extract(entry);
            var t    = BitConverter.ToUInt64(data.Value, 0);
            return new DateTime((long)BitOperations.RotateRight(BitOperations.RotateRight(t, 2) ^ BitConverter.ToUInt64(data.Key, 0), 3), DateTimeKind.Utc);
        }

        /// <summary>
        /// Gets the terminals.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        /// Returns the extracted value.
        /// </returns>
        protected ICollection<Terminal> GetTerminals(byte[] entry)
        {
            ArgumentGuard.ThrowIfNull(entry, nameof(entry));

            var data = this.Extract(entry);

            byte[] salt      = data.Key;

            // Utf8-Encoded Terminal information.
            byte[] encryptedByteData = data.Value;

            // restore the key from the salt
            byte[] key       = new byte[salt.Length * 2];
            Buffer.BlockCopy(salt, 0, key, 0, salt.Length);
            Buffer.BlockCopy(BitOperations.RotateLeft(salt, 5), 0, key, salt.Length, salt.Length);

            // decrypt encrypted terminal data and immedialtely split into terminal records
            using (var aes = CreateAes(salt, key))
            {
#pragma warning disable CA5401 //CryptoStrem init ist an dieser Stelle OK.
                using var msDecrypt         = new MemoryStream(encryptedByteData);
                using var csDecrypt         = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Read);
#pragma warning restore CA5401
                using var srDecrypt         = new StreamReader(csDecrypt, Encoding.UTF8);

                var items                   = srDecrypt.ReadToEnd().TrimEnd('\0').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                var terminals               = new List<Terminal>(items.Length);
                foreach (var item in items)
                {
                    var dataArray = item.Split(':');
                    if (dataArray.Length != 4)
                    {
                        throw new LicenseStoreException(
                            Localizer.Localize("Terminal data is invalid: '{0}'", item));
                    }

                    terminals.Add(
                        new Terminal(dataArray[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))
                        {
                            Number   = int.Parse(dataArray[0], CultureInfo.InvariantCulture),
                            LocalKey = dataArray[1],
                            Counter  = int.Parse(dataArray[2], CultureInfo.InvariantCulture)
                        });
                }

                return terminals;
            }
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        /// Returns the extracted value.
        /// </returns>
        protected Session GetSession(byte[] entry)
        {
            ArgumentGuard.ThrowIfNull(entry, nameof(entry));

            var data = this.Extract(entry);
            var bytes = BitOperations.RotateRight(data.Value, 1);
            BitOperations.XorInplace(bytes, data.Key);

            bytes = BitOperations.RotateRight(bytes, 5);
            var text = Encoding.UTF8.GetString(bytes).Split(new[] { ':' }, 3);
            var timestamp = new DateTime(long.Parse(text[0], CultureInfo.InvariantCulture), DateTimeKind.Utc);

            var session = new Session
            {
                Timestamp = timestamp,
                SessionId = text[1]
            };
            session.Modules.AddRange(text[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
            return session;
        }

        /// <summary>
        /// Gets the expiration date.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns>
        /// Returns the extracted value.
        /// </returns>
        protected DateTime GetExpirationDate(byte[] entry)
        {
            ArgumentGuard.ThrowIfNull(entry, nameof(entry));

            var data = this.Extract(entry);
            var t    = BitConverter.ToUInt64(data.Value, 0);
            return new DateTime((long)BitOperations.RotateRight(BitOperations.RotateRight(t, 6) ^ BitConverter.ToUInt64(data.Key, 0), 4), DateTimeKind.Utc);
        }

        private static Aes CreateAes(byte[] initVector, byte[] key)
        {
            var aes          = Aes.Create();
            aes.Mode         = CipherMode.CBC;
            aes.KeySize      = 128;
            aes.BlockSize    = 128;
            aes.FeedbackSize = 128;
            aes.Padding      = PaddingMode.Zeros;
            aes.Key          = key;
            aes.IV           = initVector;
            return aes;
        }

        private byte[] CreateSalt()
        {
            var salt = new byte[SaltLenghtInBytes];
            this.random.GetBytes(salt);
            return salt;
        }

        private (byte[] Value, byte[] Key) Extract(byte[] entry)
        {
            var salt  = new byte[SaltLenghtInBytes];
            var hash  = new byte[32];
            var value = new byte[entry.Length - salt.Length - hash.Length - PrefixLengthInBytes];

            Buffer.BlockCopy(entry, PrefixLengthInBytes, salt, 0, SaltLenghtInBytes);
            Buffer.BlockCopy(entry, PrefixLengthInBytes + SaltLenghtInBytes, hash, 0, 32);
            Buffer.BlockCopy(entry, entry.Length - value.Length, value, 0, value.Length);

            BitOperations.XorInplace(hash, salt);
            if (!this.sha256.ComputeHash(BitOperations.Xor(value, salt)).SequenceEqual(hash))
            {
                throw new LicenseStoreException(Localizer.Localize("Hash does not match"));
            }

            return (value, salt);
        }

        private byte[] Create(LicensePrefix prefix, byte[] salt, byte[] value)
        {
            byte[] hash = this.sha256.ComputeHash(BitOperations.Xor(value, salt));
            BitOperations.XorInplace(hash, salt);

            byte[] buffer = new byte[PrefixLengthInBytes + salt.Length + hash.Length + value.Length];
            buffer[0] = (byte)prefix;
            Buffer.BlockCopy(salt, 0, buffer, PrefixLengthInBytes, salt.Length);
            Buffer.BlockCopy(hash, 0, buffer, salt.Length + PrefixLengthInBytes, hash.Length);
            Buffer.BlockCopy(value, 0, buffer, hash.Length + salt.Length + PrefixLengthInBytes, value.Length);

            return buffer;
        }

        /// <summary>
        /// Provides a list of prefixes.
        /// </summary>
        protected enum LicensePrefix : byte
        {
            /// <summary>
            /// Prefix for the timestamp.
            /// </summary>
            Timestamp = 1,

            /// <summary>
            /// Prefix for the expiration date.
            /// </summary>
            ExpirationDate = 2,

            /// <summary>
            /// Prefix for the temrinals.
            /// </summary>
            Terminals = 3,

            /// <summary>
            /// Prefix for the sessions.
            /// </summary>
            Sessions = 4,

            /// <summary>
            /// Prefix for the stamp.
            /// </summary>
            Stamp = 5
        }

        const int SaltLenghtInBytes  = 16;
        const int PrefixLengthInBytes = 3;
    }
}
