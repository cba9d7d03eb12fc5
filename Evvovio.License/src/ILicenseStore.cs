namespace Evvovio.License
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The persistent store of the license server (timestamp, expiration date, stamp and terminals).
    /// </summary>
    public interface ILicenseStore : IDisposable
    {
        /// <summary>
        /// Sets the timestamp to now.
        /// </summary>
        void SetTimestamp();

        /// <summary>
        /// Sets or, with null, removes the expiration date of the temporary license.
        /// </summary>
        void SetExpirationDate(DateTime? expirationDate);

        /// <summary>
        /// Gets the stamp of the store; it is created on first use.
        /// </summary>
        ulong GetStamp();

        /// <summary>
        /// Gets the timestamp, or null if none is stored.
        /// </summary>
        DateTime? GetTimestamp();

        /// <summary>
        /// Gets the terminals.
        /// </summary>
        ICollection<Terminal> GetTerminals();

        /// <summary>
        /// Stores the terminals under a lock taken by <see cref="LockTerminals"/>.
        /// </summary>
        /// <returns>False, if the terminals were changed in the meantime.</returns>
        bool SetTerminals(ICollection<Terminal> terminals, IDisposable lockObject);

        /// <summary>
        /// Gets the expiration date of the temporary license, or null if none is stored.
        /// </summary>
        DateTime? GetExpirationDate();

        /// <summary>
        /// Gets the terminal with the number and local key, or null.
        /// </summary>
        Terminal GetTerminal(int terminalNumber, string localKey);

        /// <summary>
        /// Locks the terminals for a following <see cref="SetTerminals"/>.
        /// </summary>
        IDisposable LockTerminals();
    }
}
