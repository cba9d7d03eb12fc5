using Evvovio.Core.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evvovio.Core
{
    /// <summary>
    /// Provides guard clause methods to ensure valid method parameters.
    /// </summary>
    public static class ArgumentGuard
    {
        /// <summary>
        /// The localizer is resolved once, when this class is first touched, and shared by every
        /// guard.
        /// </summary>
        private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> if the specified argument is <see langword="null" />.
        /// </summary>
        /// <typeparam name="T">The type of the argument to check.</typeparam>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>The the specified <paramref name="value" />.</returns>
        [return: NotNull]
        public static T ThrowIfNull<T>(this T value, [CallerArgumentExpression("value")] string? argumentName = null)
        {
            // For a non-nullable value type T this comparison is always false, so structs pass
            // straight through.
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return value;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> or <see cref="ArgumentNullException"/> if the specified argument is <see langword="null" /> or empty.
        /// </summary>
        /// <param name="value">The value of the argument.</param>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>The the specified <paramref name="value" />.</returns>
        [return: NotNull]
        public static string ThrowIfNullOrEmpty(this string? value, [CallerArgumentExpression("value")] string? argumentName = null)
        {
            // The null check comes first so a null string raises ArgumentNullException, not the
            // empty-argument error.
            _ = ThrowIfNull(value, argumentName);

            // Only the empty string is rejected; whitespace such as " " is returned unchanged.
            return string.IsNullOrEmpty(value) ? throw new ArgumentException(Localizer.Localize("Argument '{0}' must not be empty.", argumentName), argumentName) : value;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> or <see cref="ArgumentNullException"/> if the specified argument is <see langword="null" /> or empty.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="items">The items of the argument to check.</param>
        /// <param name="argumentName">The name of the argument.</param>
        /// <returns>The the specified <paramref name="items" />.</returns>
        [return: NotNull]
        public static T ThrowIfNullOrEmpty<T>(this T items, [CallerArgumentExpression("items")] string? argumentName = null)
            where T : IEnumerable
        {
            _ = ThrowIfNull(items, argumentName);

            // Cast<object?>().Any() reads at most one element, so a lazy sequence is started but
            // not fully enumerated.
            return !items.Cast<object?>().Any() ? throw new ArgumentException(Localizer.Localize("Argument '{0}' must not be empty.", argumentName), argumentName) : items;
        }
    }
}
