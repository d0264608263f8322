/*
 * Wraps a private List<T> and raises an event for each kind of change: single add, single remove,
 * range add, range remove and clear. Single-item events carry the item in
 * ListChangedEventArgs.item, and range events carry the caller's list in collection. Index-based
 * members throw NotSupportedException, so callers work through Add, Remove, the range methods,
 * Contains, Count and enumeration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace BriveDor.ViewModels.Utility
{
    public class ExtendedList<T> : IList<T>
    {
        private List<T> items;

        #region Event Declarations
        public event EventHandler<ListChangedEventArgs<T>> ItemAdded;
        public event EventHandler<ListChangedEventArgs<T>> ItemRemoved;
        public event EventHandler<ListChangedEventArgs<T>> ItemRangeAdded;
        public event EventHandler<ListChangedEventArgs<T>> ItemRangeRemoved;
        public event EventHandler<EventArgs> ItemsCleared;

        #endregion

        #region constructor

        /// <summary>
        /// Copies the given list, so later changes to either list do not affect the other. The
        /// elements themselves are shared.
        /// </summary>
        public ExtendedList(List<T> list)
        {
            items = new List<T>(list);
        }
        /// <summary>
        /// Copies the source's inner list directly. Its event subscribers are not carried over.
        /// </summary>
        public ExtendedList(ExtendedList<T> list)
        {
            items = new List<T>(list.items);
        }
        public ExtendedList()
        {
            items = new List<T>();
        }

        #endregion

        #region Public Methods

        public void Add(T item)
        {
            // The event fires before the item is stored, so handlers that read this list do not
            // yet see the new item.
            if (ItemAdded != null)
                ItemAdded(this, new ListChangedEventArgs<T> { item = item });
            items.Add(item);
        }

        public void Clear()
        {
            // The list is cleared first, so handlers find it empty.
            items.Clear();
            if (ItemsCleared != null)
                ItemsCleared(this, new EventArgs());
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public bool IsReadOnly
        {
            get;
            set;
        }

        public T this[int index]
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        public bool Remove(T item)
        {
            // Nothing is raised when the item is absent. Otherwise one occurrence is removed and
            // ItemRemoved follows.
            if (items.Contains(item))
            {
                bool ret = items.Remove(item);
                if (ItemRemoved != null)
                    ItemRemoved(this, new ListChangedEventArgs<T> { item = item });
                return ret;
            }
            return false;
        }
        #endregion

        #region IEnumerable Methods
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion

        #region Custom Methods

        public void AddRange(List<T> collection)
        {
            // Items are appended before the event is raised, and an empty range raises nothing.
            items.AddRange(collection.ToList());
            if (collection.Count > 0 && ItemRangeAdded != null)
            {
                ItemRangeAdded(this, new ListChangedEventArgs<T> { collection = collection });
            }
        }

        public void RemoveRange(List<T> collection)
        {
             // Drops every occurrence of the given items and keeps the remaining duplicates.
             // The field then points at a new list.
             HashSet<T> toRemove = new HashSet<T>(collection);
             items = items.Where(i => !toRemove.Contains(i)).ToList();
             // The event carries the requested items, including any that were not in the list.
             if (collection.Count > 0 && ItemRangeRemoved != null)
             {
                ItemRangeRemoved(this, new ListChangedEventArgs<T> { collection = collection });
             }
        }
        #endregion

        #region NOT IMP

        public int IndexOf(T item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // The only member in this region that works. It copies the items in list order.
            items.CopyTo(array, arrayIndex);
        }

        #endregion
    }

    public class ListChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set for single-item events. Range events fill collection instead.
        /// </summary>
        public T item { get; set; }

        public IEnumerable<T> collection { get; set; }

    }
}
