using System;

namespace Evvovio.Data
{
    /// <summary>
    /// Represents event data for the <see cref="DataDispatcherBase.DataChanged"/>, <see cref="DataDispatcherBase.ItemCreated"/>, 
    /// <see cref="DataDispatcherBase.ItemDeleted"/> and <see cref="DataDispatcherBase.ItemModified"/> events.
    /// </summary>
    public class DataDispatcherEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Only the assignments are done here; itemType is not checked for null. A filtered
        /// dispatcher calls IsAssignableFrom on ItemType, which fails when it is null.
        /// </summary>
        public DataDispatcherEventArgs(
            object? itemId,
            Type itemType,
            DataEvent dataEvent,
            object? parentId = null
        )
        {
            this.ItemId = itemId;
            this.ItemType = itemType;
            this.DataEvent = dataEvent;
            this.ParentId = parentId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type of the event.
        /// </summary>
        /// <value>
        /// A <see cref="DataEvent"/> value that reflects the type of the event.
        /// </value>
        public DataEvent DataEvent { get; }

        /// <summary>
        /// Gets the identifier of the item for which the event occured.
        /// </summary>
        /// <value>
        /// The identifier of the item for which the event occured.
        /// </value>
        public object? ItemId { get; }

        /// <summary>
        /// The parent identifier, if one was passed; it defaults to null.
        /// </summary>
        public object? ParentId { get; }

        /// <summary>
        /// Gets the type of the item for which the event occured.
        /// </summary>
        /// <value>
        /// The <see cref="Type"/> of the item for which the event occured.
        /// </value>
        public Type ItemType { get; }

        #endregion
    }
}
