using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="string"/>.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Creates a stream from the given string.
        /// </summary>
        /// <param name="stringValue">The string value that gets converted.</param>
        /// <param name="encoding">The encoding that is used to convert the string into a sequence of bytes.</param>
        /// <returns>A stream containing the string value.</returns>
        /// <remarks>
        /// By default UTF-8 is used as encoding if the <paramref name="encoding"/> parameter is not specified.
        /// </remarks>
        public static MemoryStream AsStream(this string stringValue, Encoding? encoding = null)
        {
            ArgumentGuard.ThrowIfNull(stringValue, nameof(stringValue));

            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            // The stream is writable and positioned at 0, so it can be read straight away.
            return new MemoryStream(encoding.GetBytes(stringValue)) { Position = 0 };
        }

        /// <summary>
        /// Trims a single char from the beginning of a string and returns
        /// the number of trimmed chars.
        /// </summary>
        /// <param name="input">The string to trim.</param>
        /// <param name="trimChar">The char to trim from the beginning.</param>
        /// <param name="numberOfTrimmedChars">The number of trimmed chars.</param>
        /// <returns>The trimmed string.</returns>
        public static string TrimStart(this string input, char trimChar, out int numberOfTrimmedChars)
        {
            // A null input returns an empty string, not null.
            if (string.IsNullOrEmpty(input))
            {
                numberOfTrimmedChars = 0;
                return string.Empty;
            }

            var trimmed = 0;
            // Each pass allocates a new substring. For example, "//a" with '/' returns "a" and a
            // count of 2.
            while (input.StartsWith(trimChar))
            {
                input = input[1..];
                trimmed++;
            }

            numberOfTrimmedChars = trimmed;

            return input;
        }

        /// <summary>
        /// Determines whether the current string starts with any 
        /// of the values passed in <paramref name="startValues"/>.
        /// </summary>
        /// <param name="stringValue">The string value that should be checked against the start values.</param>
        /// <param name="startValues">The string values that should checked if the <paramref name="stringValue"/> starts with.</param>
        /// <returns>
        ///   <c>true</c>, if the <paramref name="stringValue"/> starts with any of the <paramref name="startValues"/>;
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool StartsWithAnyOf(this string stringValue, params string[] startValues)
        {
            // A null stringValue returns false, but a null startValues throws. An empty
            // startValues array gives false.
            return stringValue != null && startValues.Any(x => stringValue.StartsWith(x, StringComparison.Ordinal));
        }

        /// <summary>
        /// Determines whether the current string starts with any
        /// of the values passed in <paramref name="startValues"/> based on the given <paramref name="stringComparison"/>.
        /// </summary>
        /// <param name="stringValue">The string value that should be checked against the start values.</param>
        /// <param name="stringComparison">The comparison argument used to check.</param>
        /// <param name="startValues">The string values that should checked if the <paramref name="stringValue"/> starts with.</param>
        /// <returns>
        ///   <c>true</c>, if the <paramref name="stringValue"/> starts with any of the <paramref name="startValues"/>;
        /// otherwise <c>false</c>.
        /// </returns>
        public static bool StartsWithAnyOf(this string stringValue, StringComparison stringComparison, params string[] startValues)
        {
            // Same null and empty behavior as the overload above, but uses the comparison the
            // caller passes.
            return stringValue != null && startValues.Any(x => stringValue.StartsWith(x, stringComparison));
        }
    }
}
