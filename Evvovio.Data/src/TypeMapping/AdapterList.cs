using System;
using System.Collections.Generic;
using System.Linq;
using Evvovio.Core;
using Evvovio.Core.Localization;

namespace Evvovio.Data.TypeMapping
{
    /// <summary>
    /// An instance of type IList that delegates its operations to an ICollection instance.
    /// </summary>
    /// <typeparam name="TInterface">Destination type.</typeparam>
    /// <typeparam name="TClass">Source type, can be implicitly casted to TInterface.</typeparam>
    public class AdapterList<TInterface, TClass> : AdapterCollection<TInterface, TClass>, IList<TInterface>
        where TClass : TInterface
    {
        /// <summary>
        /// Initializes an instance of <see cref="AdapterList{TInterface, TClass}"/>.
        /// </summary>
        /// <param name="getIndex">Returns an index, given a TInterface derived object.</param>
        /// <param name="originalCollection">The original collection.</param>
        /// <param name="setIndex">Sets the index with which to decorate inside original collection.</param>
        public AdapterList(ICollection<TClass> originalCollection, Func<TInterface, int> getIndex, Action<TInterface, int> setIndex)
           : base(originalCollection)
        {
            ArgumentGuard.ThrowIfNull(getIndex, nameof(getIndex));
            ArgumentGuard.ThrowIfNull(setIndex, nameof(setIndex));
            // The base class field is private, so this class keeps its own reference to the same
            // collection.
            this.originalCollection = originalCollection;
            // The ordered copy is taken once; changes made straight to the original collection
            // afterwards are not seen by this list.
            list = originalCollection.Cast<TInterface>().OrderBy(getIndex).ToList();
            this.setIndex = setIndex;
        }

        /// <summary>
        /// Initializes an instance of <see cref="AdapterList{TInterface, TClass}"/>.
        /// </summary>
        /// <param name="getIndex">Returns an index, given a TInterface derived object.</param>
        /// <param name="originalCollection">The original collection.</param>
        /// <param name="setIndex">Sets the index with which to decorate inside original collection.</param>
        public AdapterList(ICollection<TClass> originalCollection, Func<TInterface, short> getIndex, Action<TInterface, short> setIndex)
            : base(originalCollection)
        {
            ArgumentGuard.ThrowIfNull(getIndex, nameof(getIndex));
            ArgumentGuard.ThrowIfNull(setIndex, nameof(setIndex));
            this.originalCollection = originalCollection;
            list = originalCollection.Cast<TInterface>().OrderBy(getIndex).ToList();
            // Only one of the two setters is ever set; which one depends on the constructor, and
            // AdjustIndexes uses it.
            setIndexShort = setIndex;
        }

        #region ICollection<TInterface> Members
        /// <summary>
        /// Adds an entry to this collection.
        /// </summary>
        /// <param name="item">Item to add.</param>
        public override void Add(TInterface item)
        {
            base.Add(item);
            list.Add(item);
            // Every change renumbers all items from 0, so indexes stay gap-free; after adding a
            // third item they are 0, 1 and 2.
            AdjustIndexes();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">Item to be removed</param>
        /// <returns>True if an entry could be removed from the collection.</returns>
        public override bool Remove(TInterface item)
        {
            var returnValue = base.Remove(item);
            if (returnValue)
            {
                // The ordered list is only changed when the original collection really held the
                // item, so the two stay in step.
                list.Remove(item);
                AdjustIndexes();
            }

            return returnValue;
        }

        /// <summary>
        /// Clears this collection instance.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // No renumbering is done, since there are no items left to number.
            list.Clear();
        }
        #endregion

        #region List<TInterface> Members
        /// <summary>
        /// Index operator.
        /// </summary>
        /// <param name="index">Index to get or set item.</param>
        public TInterface this[int index]
        {
            get => list[index];
            set
            {
                var old = list[index];
                // Replacing means taking out and adding in the original collection, which has no
                // positions; the place in the order is kept only in the list.
                originalCollection.Remove((TClass)old);
                originalCollection.Add((TClass)value);
                list[index] = value;
                AdjustIndexes();
            }
        }

        /// <summary>
        /// Get the index of a contained element.
        /// </summary>
        /// <param name="item">Element that is searched for.</param>
        /// <returns>The index of the element in the list or -1 if it has not been found.</returns>
        public int IndexOf(TInterface item) => list.IndexOf(item);

        /// <summary>
        /// Add Element to this instance.
        /// </summary>
        /// <param name="index">Index to add item at.</param>
        /// <param name="item">Element to add to the list.</param>
        public void Insert(int index, TInterface item)
        {
            // The original collection is changed first, so if the cast fails the list is left as
            // it was.
            originalCollection.Add((TClass)item);
            list.Insert(index, item);
            AdjustIndexes();
        }

        /// <summary>
        /// Remove item at given position.
        /// </summary>
        /// <param name="index">Inde of element to remove.</param>
        public void RemoveAt(int index)
        {
            var item = list[index];
            originalCollection.Remove((TClass)item);
            list.RemoveAt(index);
            AdjustIndexes();
        }
        #endregion

        private void AdjustIndexes()
        {
            for (var i = 0; i < list.Count; i++)
            {
                if (setIndex is not null)
                {
                    setIndex(list[i], i);
                }
                else if (setIndexShort is not null)
                {
                    // The cast truncates silently once a list has more than 32767 items.
                    setIndexShort(list[i], (short)i);
                }
                else
                {
                    // Not reachable through either constructor, since both reject a null setter.
                    throw new InvalidOperationException(Localizer.Localize("No setter is specified."));
                }
            }
        }

        private readonly IList<TInterface> list;
        private readonly Action<TInterface, int> setIndex;
        private readonly Action<TInterface, short> setIndexShort;
        private readonly ICollection<TClass> originalCollection;

        private static readonly ILocalizationService Localizer = Data.Localizer.Instance;
    }
}
