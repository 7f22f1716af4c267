/*
 * Holds at most a fixed number of items; once full, each Add overwrites the oldest one. Enumerates
 * the items held, oldest first, so LINQ (e.g. Average) works over the latest values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyriNex.Core
{
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;
        private int _count;

        public RingBuffer(int capacity)
        {
            _items = new T[capacity];
        }

        public void Add(T item)
        {
            if (_count < _items.Length)
            {
                _items[(_start + _count++) % _items.Length] = item;
                return;
            }

            _items[_start] = item;
            _start = (_start + 1) % _items.Length;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
                yield return _items[(_start + i) % _items.Length];
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
