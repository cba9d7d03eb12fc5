using System;

namespace Evvovio.Data
{
    /// <summary>
    /// The event data payload for the BeforeSave event of the <see cref="IUnitOfWork"/>.
    /// </summary>
    public class BeforeSaveEventArgs : SaveEventArgs
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="BeforeSaveEventArgs"/> class.
        /// </summary>
        /// <param name="dataContext">The <see cref="IDataContext"/> instance related to thsi event.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataContext"/> is <c>null</c>.</exception>
        public BeforeSaveEventArgs(IDataContext dataContext)
            : base(dataContext)
        {            
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs after the data is saved.
        /// </summary>
        /// <remarks>This is a convenience event so you don't have to hook the <see cref="IUnitOfWork.Saved"/> event.
        /// </remarks>
        public event EventHandler<SaveEventArgs>? Saved;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the save operation should be cancelled. This is typically used in validation scenarios.
        /// </summary>
        /// <value>
        /// <c>true</c> if the save operation should be cancelled; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>This is a convenience property so you don't have to hook the <see cref="IUnitOfWork.Saving"/> event and assign 
        /// the value to the <see cref="SaveEventArgs.IsCancelled"/> property.</remarks>
        public bool Cancel { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Raises Saved with this instance as both sender and payload, so a handler sees the same
        /// Cancel flag and data context that the saving code set.
        /// </summary>
        public void OnSaved()
        {
            // With no handler attached, the null-conditional call makes this a no-op instead of
            // throwing.
            this.Saved?.Invoke(this, this);
        }

        #endregion
    }
}
