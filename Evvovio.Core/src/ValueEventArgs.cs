using System;

namespace Evvovio.Core
{
    /// <summary>
    /// Event arguments carrying a single value.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class ValueEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueEventArgs{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public ValueEventArgs(T value)
        {
            // The value is stored as given; null is allowed for reference types.
            Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value { get; }
    }
}
