/*
 * Walks a live List<T> by index while holding a Monitor lock on a shared object from construction
 * until Dispose, so threads locking the same object wait out the whole iteration; foreach releases
 * the lock through Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace SyriNex.Core
{
    public class ConcurrentEnumerator<T> : IEnumerator<T>, IDisposable
    {
        private List<T>? _items;
        private int _currentIndex = -1;
        private T? _current;

        private object? _sharedContext;
        private bool _isDisposed;

        public ConcurrentEnumerator(List<T> items, object? sharedContext = null)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
            _sharedContext = sharedContext ?? new object();
            _current = default;
            Monitor.Enter(_sharedContext);
        }

        ~ConcurrentEnumerator()
        {
            if (_sharedContext != null && Monitor.IsEntered(_sharedContext))
                Dispose();
        }

        public T Current => _current!;
        object? IEnumerator.Current => Current;

        /// <summary>
        /// A false result tells the compiler that both _items and _sharedContext are non-null.
        /// </summary>
        [MemberNotNullWhen(false, nameof(_items), nameof(_sharedContext))]
        private bool _IsDiposed()
        {
            return _isDisposed;
        }

        public bool MoveNext()
        {
            if (_IsDiposed())
                throw new ObjectDisposedException(nameof(ConcurrentEnumerator<T>));

            // For an empty list -1 < -1 fails, so the first call returns false; with three items
            // the index moves 0, 1, 2 and the fourth call returns false.
            if (_currentIndex < (_items!.Count - 1))
            {
                _currentIndex++;
                _current = _items[_currentIndex];
                return true;
            }

            return false;
        }

        public void Reset() => _currentIndex = -1;

        public void Dispose()
        {
            if (_IsDiposed())
            {
                return;
            }

            // Set before releasing the lock so a repeated Dispose returns early rather than
            // exiting the lock twice.
            _isDisposed = true;
            Monitor.Exit(_sharedContext);

            _sharedContext = null!;
            _items = null!;
        }
    }
}
