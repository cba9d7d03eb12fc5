using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evvovio.Core
{
    /// <summary>
    /// Provides <see cref="INotifyPropertyChanged"/> implementation.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Raised synchronously on the caller's thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the value of an property if both are not equal and raises the <see cref="PropertyChanged" />-event.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="oldValue">The original value as reference.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns><see langword="true" />, if value has changed.</returns>
        protected bool ChangeProperty<T>(ref T oldValue, T newValue, [CallerMemberName] string? propertyName = null)
        {
            // object.Equals is used, so value types are boxed and reference types use their Equals
            // override; two nulls count as equal and raise no event.
            bool hasChanged = !Equals(oldValue, newValue);
            if (hasChanged)
            {
                // The field is written before the event fires, so handlers already see the new
                // value.
                oldValue = newValue;
                OnPropertyChanged(propertyName);
            }

            return hasChanged;
        }
    }
}
