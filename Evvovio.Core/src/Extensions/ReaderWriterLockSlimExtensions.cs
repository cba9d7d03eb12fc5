using System;
using System.Threading;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="ReaderWriterLockSlim"/>.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// Enters a read lock and returns the exit as disposable so that it's used within a using statement.
        /// </summary>
        /// <param name="readerWriterLock">The <see cref="ReaderWriterLockSlim"/> that should lock the code block.</param>
        /// <returns>
        /// The disposable lock that exits the read lock of the <paramref name="readerWriterLock"/> automatically.
        /// </returns>
        public static IDisposable ReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            // The lock is entered when the disposable is created and exited on Dispose. Dispose
            // must run on the same thread, because ReaderWriterLockSlim has thread affinity.
            return new TemporaryValueChange(
                () => readerWriterLock.EnterReadLock(),
                () => readerWriterLock.ExitReadLock());
        }

        /// <summary>
        /// Enters a write lock and returns the exit as disposable so that it's used within a using statement.
        /// </summary>
        /// <param name="readerWriterLock">The <see cref="ReaderWriterLockSlim"/> that should lock the code block.</param>
        /// <returns>
        /// The disposable lock that exits the write lock of the <paramref name="readerWriterLock"/> automatically.
        /// </returns>
        public static IDisposable WriteLock(this ReaderWriterLockSlim readerWriterLock)
        {
            return new TemporaryValueChange(
                () => readerWriterLock.EnterWriteLock(), 
                () => readerWriterLock.ExitWriteLock());
        }
    }
}
