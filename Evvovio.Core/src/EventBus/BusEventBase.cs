using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// Base class for items that should be send over the service bus.
    /// </summary>
    public abstract class BusEventBase : IBusEvent
    {
        /// <summary>
        /// Keys use their default equality, and adding an existing key throws.
        /// </summary>
        private readonly Dictionary<object, object?> parameters = new();

        /// <summary>
        /// Gets the unique id of this event instance.
        /// </summary>
        /// <value>
        /// The unique id.
        /// </value>
        public Guid Id { get; } = Guid.NewGuid();

        #region override Object members

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return base.ToString() + ", Id: " + this.Id;
        }

        #endregion //override Object members

        /// <summary>
        /// Adds the given <paramref name="key"/> to the additional parameters of this <see cref="IBusEvent"/>.
        /// </summary>
        /// <param name="key">The key to add.</param>
        /// <param name="value">The value of the key.</param>
        public void AddParameter(object key, object? value)
        {
            this.parameters.Add(key, value);
        }

        /// <summary>
        /// Gets the parameters of the given <paramref name="key"/>.
        /// </summary>
        /// <typeparam name="T">The type of the parameter.</typeparam>
        /// <param name="key">The key that should be resolved.</param>
        /// <returns>The parameter of the given <paramref name="key"/></returns>
        public T? GetParameter<T>(object key)
        {
            // Throws KeyNotFoundException for a missing key and InvalidCastException for a wrong
            // type.
            return (T?)this.parameters[key];
        }

        /// <summary>
        /// Tries to gets the parameters of the given <paramref name="key"/>.
        /// </summary>
        /// <typeparam name="T">The type of the parameter.</typeparam>
        /// <param name="key">The key that should be resolved.</param>
        /// <param name="value">The value that is given as an out parameter.</param>
        /// <returns>Indicates whether a value for the given <paramref name="value"/> was found.</returns>
        public bool TryGetParameter<T>(object key, [MaybeNull] out T value)
        {
            var parameterExists = this.parameters.TryGetValue(key, out var parameterValue);
            // The cast still throws InvalidCastException when the stored value has a different
            // type.
            value = parameterExists ? (T?)parameterValue : default;
            return parameterExists;
        }
    }
}
