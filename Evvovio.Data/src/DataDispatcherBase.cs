/*
 * Base dispatcher that turns one change notification into two events. It raises the general
 * DataChanged event first, then the event for the specific kind of change, so a subscriber to both
 * sees DataChanged before the specific one.
 */
using System;
using Evvovio.Core;
using Evvovio.Core.Localization;

namespace Evvovio.Data
{
    /// <summary>
    /// Provides a base implementation for the <see cref="IDataDispatcher"/> contract.
    /// </summary>
    public abstract class DataDispatcherBase : IDataDispatcher
    {
        #region Constants

        /// <summary>
        /// The assembly's shared localizer, used only to translate the error text below.
        /// </summary>
        private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

        #endregion

        #region Events

        /// <inheritdoc/>
        public event EventHandler<DataDispatcherEventArgs>? ItemCreated;

        /// <inheritdoc/>
        public event EventHandler<DataDispatcherEventArgs>? ItemModified;

        /// <inheritdoc/>
        public event EventHandler<DataDispatcherEventArgs>? ItemDeleted;

        /// <inheritdoc/>
        public event EventHandler<DataDispatcherEventArgs>? DataChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Raises the <see cref="DataChanged"/> event and the event matching the <see cref="DataDispatcherEventArgs.DataEvent"/>.
        /// </summary>
        /// <param name="eventArgs">The event data.</param>
        protected virtual void OnDataChanged(DataDispatcherEventArgs eventArgs)
        {
            ArgumentGuard.ThrowIfNull(eventArgs, nameof(eventArgs));

            // DataChanged is raised before the kind of event is checked.
            this.DataChanged?.Invoke(this, eventArgs);

            switch (eventArgs.DataEvent)
            {
                case DataEvent.ItemCreated:
                    this.ItemCreated?.Invoke(this, eventArgs);
                    break;
                case DataEvent.ItemModified:
                    this.ItemModified?.Invoke(this, eventArgs);
                    break;
                case DataEvent.ItemDeleted:
                    this.ItemDeleted?.Invoke(this, eventArgs);
                    break;
                // A DataEvent value outside the three handled cases throws only after DataChanged
                // handlers have already run for it.
                default:
                    throw new InvalidOperationException(Localizer.Localize("Unknown DataEvent: ") + eventArgs.DataEvent.ToString());
            }
        }

        #endregion
    }
}
