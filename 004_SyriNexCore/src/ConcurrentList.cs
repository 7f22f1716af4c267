/*
 * Wraps a List<T> so every read and write locks _sharedContext, the same object handed to each
 * ConcurrentEnumerator, so a running foreach blocks other threads' locked calls until it is
 * disposed. Count reads a cached _count that is refreshed under the lock after each change, so
 * reading it takes no lock. A read-only list still accepts adds, inserts and index sets; only
 * Remove, RemoveAt and Clear throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyriNex.Core
{
    public class ConcurrentList<T> : IList<T>
    {
        private List<T> _items = new();
        private object _sharedContext = new();

        private int _count;
        private readonly object _listLock = new();
        private readonly bool _isReadonly;

        public ConcurrentList(bool isReadonly = false)
        {
            _isReadonly = isReadonly;
        }

        public ConcurrentList(List<T> items, bool isReadonly = false)
            : this(isReadonly)
        {
            // Copies the given list, so later changes to the caller's list do not reach this one.
            _items = new(items ?? throw new ArgumentNullException(nameof(items)));
            _count = _items.Count;
        }

        public bool IsReadOnly => _isReadonly;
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
                    _items[index] = value;
                    _count = _items.Count;
                }
            }
        }

        /// <summary>
        /// Hands the live list and the shared lock to the enumerator, which takes the lock at once;
        /// callers must dispose it, as foreach does, or other threads stay blocked.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => new ConcurrentEnumerator<T>(_items, _sharedContext);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(T item)
        {
            lock (_sharedContext)
            {
                _items.Add(item);
                _count = _items.Count;
            }
        }
        public void AddRange(IList<T> items)
        {
            // A null argument throws before the lock is taken; the whole batch is appended under
            // one lock, so no other locked call sees only part of it.
            if (items == null) throw new ArgumentNullException(nameof(items));

            lock (_sharedContext)
            {
                _items.AddRange(items);
                _count = _items.Count;
            }
        }
        public void Insert(int index, T item)
        {
            lock (_sharedContext)
            {
                _items.Insert(index, item);
                _count = _items.Count;
            }
        }

        public bool Remove(T item)
        {
            // The read-only check runs before the lock, so a refused removal never waits on a
            // running enumeration.
            if (_isReadonly)
            {
                throw new Exception("The list is read-only and cannot be modified.");
            }

            lock (_sharedContext)
            {
                bool success = _items.Remove(item);
                // _count is refreshed only when an item was actually removed; a missing item
                // leaves the list and count unchanged and returns false.
                if (success)
                {
                    _count = _items.Count;
                }
                return success;
            }
        }

        public void RemoveAt(int index)
        {
            if (_isReadonly)
            {
                throw new Exception("The list is read-only and cannot be modified.");
            }

            lock (_sharedContext)
            {
                _items.RemoveAt(index);
                _count = _items.Count;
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
            if (_isReadonly)
            {
                throw new Exception("The list is read-only and cannot be modified.");
            }

            lock (_sharedContext)
            {
                _items.Clear();
                _count = _items.Count;
            }
        }
    }
}
