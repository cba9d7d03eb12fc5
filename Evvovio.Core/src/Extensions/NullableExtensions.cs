using System;
using System.Diagnostics;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="Nullable{T}"/>
    /// </summary>
    public static class NullableExtensions
    {
        /// <summary>
        /// Gets the underlying value of a nullable type. If the nullable is null the default value of the type is
        /// returned.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <param name="nullable">The nullable to get the value from.</param>
        /// <returns>The value of the nullable or it's default if it's null.</returns>
        [DebuggerStepThrough]
        public static T NotNull<T>(this T? nullable) where T : struct
        {
            // For null this returns default(T), so the caller cannot tell null apart from 0 or
            // false.
            return nullable.GetValueOrDefault();
        }

        /// <summary>
        /// Determines whether the specified nullable is null or it's value is equals to it's default value.
        /// </summary>
        /// <typeparam name="T">The type of the nullable to check.</typeparam>
        /// <param name="nullable">The nullable to check.</param>
        /// <returns>
        ///   <c>true</c> if the specified nullable is null or it's value is equals to it's default value; otherwise, <c>false</c>.
        /// </returns>
        [DebuggerStepThrough]
        public static bool IsNullOrDefault<T>(this T? nullable) where T : struct, IEquatable<T>
        {
            // Equals on the boxed nullable compares against default(T). For example, an int?
            // holding 0 returns true, and null returns true through the second test.
            return default(T).Equals(nullable) || nullable == null;
        }
    }
}
