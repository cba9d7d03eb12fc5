/*
 * Guard clauses that throw for null or empty arguments and otherwise return the value, so a check
 * can be used inline in an assignment.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evvovio.Legacy.Arguments
{
    /// <summary>
    /// Guard clauses for method parameters.
    /// </summary>
    public static class ArgumentGuard
    {
        public static T ThrowIfNull<T>(T value, [CallerArgumentExpression("value")] string argumentName = null)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return value;
        }

        public static string ThrowIfNullOrEmpty(string value, [CallerArgumentExpression("value")] string argumentName = null)
        {
            ThrowIfNull(value, argumentName);

            // Null has thrown ArgumentNullException already, so only an empty string reaches the
            // ArgumentException here.
            return string.IsNullOrEmpty(value) ? throw new ArgumentException($"Argument '{argumentName}' must not be empty.", argumentName) : value;
        }
    }
}
