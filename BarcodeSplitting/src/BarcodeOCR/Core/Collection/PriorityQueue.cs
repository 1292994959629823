using System;
using System.Collections.Generic;

namespace BarcodeOCR.Core.Collection
{
    /// <summary>
    /// A binary min-heap: Dequeue returns the smallest item; items that compare equal come out in
    /// the order they were added. Not thread-safe: callers lock the queue object.
    /// </summary>
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private readonly List<KeyValuePair<long, T>> _heap = new List<KeyValuePair<long, T>>();
        private long _sequence;

        public int Count
        {
            get { return _heap.Count; }
        }

        public void Enqueue(T item)
        {
            _heap.Add(new KeyValuePair<long, T>(_sequence++, item));
            int child = _heap.Count - 1;
            while (child > 0)
            {
                int parent = (child - 1) / 2;
                if (Compare(_heap[child], _heap[parent]) >= 0)
                    break;
                Swap(child, parent);
                child = parent;
            }
        }

        /// <summary>
        /// Removes and returns the smallest item; throws when the queue is empty.
        /// </summary>
        public T Dequeue()
        {
            if (_heap.Count == 0)
                throw new InvalidOperationException("The queue is empty.");
            T result = _heap[0].Value;
            int last = _heap.Count - 1;
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            int parent = 0;
            while (true)
            {
                int left = parent * 2 + 1;
                if (left >= _heap.Count)
                    break;
                int right = left + 1;
                int smallest = (right < _heap.Count && Compare(_heap[right], _heap[left]) < 0) ? right : left;
                if (Compare(_heap[smallest], _heap[parent]) >= 0)
                    break;
                Swap(parent, smallest);
                parent = smallest;
            }
            return result;
        }

        /// <summary>
        /// The items in dequeue order, without removing them.
        /// </summary>
        public T[] ToArray()
        {
            List<KeyValuePair<long, T>> copy = new List<KeyValuePair<long, T>>(_heap);
            copy.Sort(Compare);
            T[] result = new T[copy.Count];
            for (int i = 0; i < copy.Count; i++)
                result[i] = copy[i].Value;
            return result;
        }

        private static int Compare(KeyValuePair<long, T> a, KeyValuePair<long, T> b)
        {
            int result;
            if (a.Value == null)
                result = b.Value == null ? 0 : -1;
            else
                result = a.Value.CompareTo(b.Value);
            return result != 0 ? result : a.Key.CompareTo(b.Key);
        }

        private void Swap(int i, int j)
        {
            KeyValuePair<long, T> temp = _heap[i];
            _heap[i] = _heap[j];
            _heap[j] = temp;
        }
    }
}
