/*
 * Keeps a List<T> behind the same lock-and-enumerator scheme as the list and raises
 * INotifyPropertyChanged and INotifyCollectionChanged events for each change. Every mutation
 * changes the list and then calls one of the private _Notify helpers while still holding the lock.
 * Each helper refreshes the cached _count, raises a Count property change, then a collection
 * change. Handlers therefore run on the mutating thread inside the lock, and other threads' locked
 * calls wait until they return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SyriNex.Core
{
    public class ConcurrentObservableCollection<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private List<T> _items = new();
        private object _sharedContext = new();
        private int _count;

        public event NotifyCollectionChangedEventHandler? CollectionChanged;
        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsReadOnly => false;
        public int Count => _count;

        public T this[int index]
        {
            get
            {
                lock(_sharedContext)
                {
                    return _items[index];
                }
            }
            set
            {
                lock (_sharedContext)
                {
                    // The old item is read first so the Replace event can carry the new item, the
                    // old item and the index.
                    T oldItem = _items[index];
                    _items[index] = value;
                    _NotifyCollectionReplaced(value, oldItem, index);
                }
            }
        }

        public ConcurrentObservableCollection()
        {

        }

        public ConcurrentObservableCollection(List<T> items)
            : this()
        {
            // Copies the given list, so the caller's later changes are not seen here.
            _items = new (items ?? throw new ArgumentNullException(nameof(items)));
            _NotifyCollectionCleared();
        }

        public IEnumerator<T> GetEnumerator() => new ConcurrentEnumerator<T>(_items, _sharedContext);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(T item)
        {
            lock (_sharedContext)
            {
                _items.Add(item);
                _NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item);
            }
        }
        public void AddRange(IList<T> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));

            lock (_sharedContext)
            {
                _items.AddRange(items);
                // Raises Reset rather than Add with the items, so listeners reload the whole
                // collection; this overload also announces an Item[] change.
                _NotifyCollectionChanged(NotifyCollectionChangedAction.Reset, items);
            }
        }
        public void Insert(int index, T item)
        {
            lock (_sharedContext)
            {
                _items.Insert(index, item);
                _NotifyCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
            }
        }

        public bool Remove(T item)
        {
            lock (_sharedContext)
            {
                int index = _items.IndexOf(item);
                bool success = index >= 0;
                // No events are raised when the item was not found.
                if(success)
                {
                    _items.RemoveAt(index);
                    _NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
                }
                return success;
            }
        }
        public void RemoveAt(int index)
        {
            lock (_sharedContext)
            {
                // The item is read before RemoveAt so the Remove event can carry it.
                T item = _items[index];
                _items.RemoveAt(index);
                _NotifyCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
            }
        }

        public int IndexOf(T item)
        {
            lock (_sharedContext)
            {
                return _items.IndexOf(item);
            }
        }
        public bool Contains(T item)
        {
            lock (_sharedContext)
            {
                return _items.Contains(item);
            }
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (_sharedContext)
            {
                _items.CopyTo(array, arrayIndex);
            }
        }
        public void Clear()
        {
            lock (_sharedContext)
            {
                _items.Clear();
                _NotifyCollectionCleared();
            }
        }

        /// <summary>
        /// _count is set before the events, so a handler reading Count sees the new size; after
        /// adding to a two-item collection it reads 3.
        /// </summary>
        private void _NotifyCollectionChanged(NotifyCollectionChangedAction action, T item, int index = -1)
        {
            _count = _items.Count;
            PropertyChanged?.Invoke(this, new(nameof(Count)));
            CollectionChanged?.Invoke(this, new(action, item, index));
        }
        /// <summary>
        /// The items argument is not put into the event, since a Reset event takes no item list;
        /// "Item[]" is the property name used for indexer changes.
        /// </summary>
        private void _NotifyCollectionChanged(NotifyCollectionChangedAction action, IList<T> items)
        {
            _count = _items.Count;
            PropertyChanged?.Invoke(this, new(nameof(Count)));
            PropertyChanged?.Invoke(this, new("Item[]"));
            CollectionChanged?.Invoke(this, new(action));
        }
        private void _NotifyCollectionReplaced(T newItem, T oldItem, int index)
        {
            _count = _items.Count;
            PropertyChanged?.Invoke(this, new(nameof(Count)));
            CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
        }
        /// <summary>
        /// Used by Clear and the list constructor; Reset tells listeners to discard any cached view
        /// and reread the collection.
        /// </summary>
        private void _NotifyCollectionCleared()
        {
            _count = _items.Count;
            PropertyChanged?.Invoke(this, new(nameof(Count)));
            CollectionChanged?.Invoke(this, new(NotifyCollectionChangedAction.Reset));
        }
    }
}
