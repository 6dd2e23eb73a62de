using System;
using System.Collections;

namespace BrariRen.Web.Localization 
{
    /// <summary>
    /// A class to represent a collection of items in a CulturePicker control.
    /// </summary>
    public sealed class CultureListItemCollection : CollectionBase 
    {
        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="value">The item to add.</param>
        public void Add(CultureListItem value) 
        {
            // Duplicates are allowed, but CollectionBase rejects null with ArgumentNullException.
            List.Add(value);
        }

        /// <summary>
        /// Returns a value indicating whether a specified value is contained within the collection.
        /// </summary>
        /// <param name="value">The item to find in the collection.</param>
        public bool Contains(CultureListItem value) 
        {
            // CultureListItem does not override Equals, so matching is by reference: two items
            // with equal text and culture are distinct.
            return List.Contains(value);
        }

        /// <summary>
        /// Returns a value indicating the 0-based index of a specified value in the collection.
        /// </summary>
        /// <param name="value">The item to find in the collection.</param>
        public int IndexOf(CultureListItem value) 
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Returns the item at a specified 0-based index in the collection.
        /// </summary>
        /// <param name="index">The index of the item to retrieve.</param>
        public CultureListItem this[int index] 
        {
            // There is no setter. An index outside 0 to Count-1 throws
            // ArgumentOutOfRangeException.
            get { return (CultureListItem)List[index]; }
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="value">The item to remove.</param>
        public void Remove(CultureListItem value) 
        {
            // CollectionBase throws ArgumentException if the item is absent, and removes only the
            // first occurrence.
            List.Remove(value);
        }
    }
}
