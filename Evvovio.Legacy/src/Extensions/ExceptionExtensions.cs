/*
 * Tells whether an exception comes from file access: an IOException, including its subclasses, or
 * an UnauthorizedAccessException.
 */
using System;
using System.IO;

namespace Evvovio.Legacy.Extensions
{
    public static class ExceptionExtensions
    {
        public static bool IsFileSystemException(this Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException;
        }
    }
}
