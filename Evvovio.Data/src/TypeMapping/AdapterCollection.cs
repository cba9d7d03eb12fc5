using Evvovio.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Evvovio.Data.TypeMapping
{
    /// <summary>
    /// An instance of type ICollection that delegates its operations to an underlying ICollection instance.
    /// </summary>
    /// <typeparam name="TInterface">Destination type.</typeparam>
    /// <typeparam name="TClass">Source type, can be implicitly casted to TInterface.</typeparam>
    public class AdapterCollection<TInterface, TClass> : ICollection<TInterface>, IEditableCollection where TClass : TInterface
    {
        /// <summary>
        /// All storage lives here; this class keeps no copy of its own.
        /// </summary>
        private readonly ICollection<TClass> originalCollection;

        /// <summary>
        /// Initializes a new <see cref="AdapterCollection{TInterface, TClass}"/> instance.
        /// </summary>
        /// <param name="collection">The collection that is to be adapted.</param>
        public AdapterCollection(ICollection<TClass> collection) => originalCollection = collection;

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>
        public int Count => originalCollection.Count;

        /// <summary>
        /// Gets a value that indicates if this collection instance is read-only.
        /// </summary>
        public bool IsReadOnly => originalCollection.IsReadOnly;

        /// <summary>
        /// Adds an entry to this collection.
        /// </summary>
        public virtual void Add(TInterface item) => originalCollection.Add((TClass)item);

        /// <summary>
        /// Clears this collection instance.
        /// </summary>
        public virtual void Clear() => originalCollection.Clear();

        /// <summary>
        /// Determines if this collection instance contains a given item.
        /// </summary>
        public bool Contains(TInterface item) => originalCollection.Contains((TClass)item);

        /// <summary>
        /// Copies this instance to another array.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="arrayIndex">Position in destination array to start copying to.</param>
        public void CopyTo(TInterface[] array, int arrayIndex)
        {
            // Copies in enumeration order; a null array is rejected here, while too small an array
            // fails on write.
            ArgumentGuard.ThrowIfNull(array, nameof(array));
            var index = arrayIndex;
            foreach (var item in this)
            {
                array[index++] = item;
            }
        }

        /// <summary>
        /// Returns an enumerator for this collection instance.
        /// </summary>
        /// <returns>An enumerator for this collection instance.</returns>
        public IEnumerator<TInterface> GetEnumerator() => originalCollection.Cast<TInterface>().GetEnumerator();

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">Item to be removed</param>
        /// <returns>True if an entry could be removed from the collection.</returns>
        public virtual bool Remove(TInterface item) => originalCollection.Remove((TClass)item);

        /// <summary>
        /// The non-generic enumerator returns the TClass items directly, with no cast to
        /// TInterface.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => originalCollection.GetEnumerator();

        #region IEditableCollection Members

        /// <summary>
        /// Casting an object that is not a TClass throws InvalidCastException.
        /// </summary>
        void IEditableCollection.Add(object item) => originalCollection.Add((TClass)item);

        bool IEditableCollection.Remove(object item) => originalCollection.Remove((TClass)item);

        bool IEditableCollection.Contains(object item) => originalCollection.Contains((TClass)item);

        #endregion

    }
}
