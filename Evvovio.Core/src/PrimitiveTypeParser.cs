using Evvovio.Core.Localization;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.Core
{
    /// <summary>
    /// Provides parsing for .NET primitive types and special cases.
    /// Parses a string representation according to its type.
    /// </summary>
    public static class PrimitiveTypeParser
    {
        private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

        /// <summary>
        /// Gets the specified string value as the specified type.
        /// </summary>
        /// <param name="type">The type to parse the string value as.</param>
        /// <param name="stringValue">The string value which will be parsed as the specified type value.</param>
        /// <returns>The parsed object.</returns>
        /// <exception cref="InvalidOperationException">Cannot parse string value as the specified type.</exception>
        public static object Parse(Type type, string stringValue)
        {
            _ = ArgumentGuard.ThrowIfNull(type);
            // A null result counts as a failure here, so a Nullable<T> type with an empty string
            // throws even though TryParse succeeds.
            return !TryParse(type, stringValue, out var parsedObj) || parsedObj == null
                ? throw new InvalidOperationException(Localizer.Localize("String \"{0}\" cannot be converted to {1}", stringValue, type.FullName))
                : parsedObj;
        }

        /// <summary>
        /// Tries to get the specified string value as the specified type.
        /// </summary>
        /// <param name="type">The type to try parse the string value as.</param>
        /// <param name="stringValue">The string value which will be tried to parse as the specified type value.</param>
        /// <param name="parsedValue">The parsed value.</param>
        /// <returns><see langword="true" /> if value can be parsed as the specified type value, <see langword="false" /> otherwise.</returns>
        public static bool TryParse(Type type, string stringValue, [MaybeNullWhen(false)] out object parsedValue)
        {
            _ = ArgumentGuard.ThrowIfNull(type);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // For Nullable<T>, null or "" parses to null and succeeds; any other text is
                // parsed as the underlying T.
                if (string.IsNullOrEmpty(stringValue))
                {
                    parsedValue = null;
                    return true;
                }

                type = type.GetGenericArguments()[0];
            }

            if (type == typeof(int))
            {
                // Numeric parsing uses the current culture; for example "1,5" as a decimal depends
                // on the thread culture.
                var result = int.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(long))
            {
                var result = long.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(decimal))
            {
                var result = decimal.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(double))
            {
                var result = double.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(float))
            {
                var result = float.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(byte))
            {
                var result = byte.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type == typeof(string))
            {
                // Strings are returned as given, including null.
                parsedValue = stringValue;
                return true;
            }

            if (type == typeof(Guid))
            {
                var result = Guid.TryParse(stringValue, out var val);
                parsedValue = val;
                return result;
            }

            if (type.IsEnum)
            {
                try
                {
                    // Enum.Parse is case-sensitive and accepts numeric text, so "42" succeeds even
                    // when no member has that value.
                    parsedValue = Enum.Parse(type, stringValue);
                    return true;
                }
                catch (ArgumentException)
                {
                    parsedValue = null;
                    return false;
                }
            }

            // Types not listed above, such as bool or DateTime, are never parsed.
            parsedValue = null;
            return false;
        }
    }
}
