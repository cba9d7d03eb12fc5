using System;
using System.Diagnostics.CodeAnalysis;

namespace Evvovio.Core.EventBus
{
    /// <summary>
    /// An event that is sent over the event bus.
    /// </summary>
    public interface IBusEvent
    {
        /// <summary>
        /// Gets the unique id of this event instance.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Adds the given <paramref name="key"/> to the additional parameters of this event.
        /// </summary>
        void AddParameter(object key, object? value);

        /// <summary>
        /// Gets the parameter of the given <paramref name="key"/>.
        /// </summary>
        T? GetParameter<T>(object key);

        /// <summary>
        /// Tries to get the parameter of the given <paramref name="key"/>.
        /// </summary>
        bool TryGetParameter<T>(object key, [MaybeNull] out T value);
    }
}
