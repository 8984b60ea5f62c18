/*
 * Keeps a FIFO queue for each priority level in a SortedDictionary keyed by PriorityLevel. Dequeue
 * and Peek take from the first non-empty queue in ascending key order. Every member locks
 * _dataLock. _totalSize tracks the number of items across all levels, so Count and IsEmpty do not
 * walk the queues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Common.Utilities.Collection
{
    public class PriorityQueue<T>
    {
        private readonly object _dataLock = new object();
        private readonly SortedDictionary<PriorityLevel, Queue<T>> _data;

        /// <summary>
        /// Equals the sum of all level queue counts. It is changed inside the same lock as each
        /// enqueue, dequeue and clear.
        /// </summary>
        private int _totalSize;

        public PriorityQueue()
        {
            _data = new SortedDictionary<PriorityLevel, Queue<T>>();
            _totalSize = 0;
        }

        public void Enqueue(T item, PriorityLevel priority = PriorityLevel.Normal)
        {
            lock (_dataLock)
            {
                // A level's queue is created on its first Enqueue. It stays in the dictionary
                // after it empties, until Clear.
                if (!_data.ContainsKey(priority))
                    _data.Add(priority, new Queue<T>());

                _data[priority].Enqueue(item);
                ++_totalSize;
            }
        }

        public T Dequeue()
        {
            lock (_dataLock)
            {
                // IsEmpty takes _dataLock again while this thread already holds it. Monitor locks
                // are reentrant, so this does not block.
                Validate.AssertIsFalse<InvalidOperationException>(IsEmpty);

                // Empty levels left in the dictionary are skipped by the Where filter. For
                // example, x is enqueued at level A and then y at level B, where B sorts before A.
                // Dequeue returns y, then x. Within one level, items come out in insertion order.
                Queue<T> priorityQueue = _data.Values.Where(q => q.Count > 0).FirstOrDefault();

                if (priorityQueue != null)
                {
                    --_totalSize;

                    return priorityQueue.Dequeue();
                }
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Throws KeyNotFoundException if that level was never used, and
        /// InvalidOperationException if the level is empty; the count is then left unchanged.
        /// </summary>
        public T Dequeue(PriorityLevel priority)
        {
            T item;

            lock (_dataLock)
            {
                item = _data[priority].Dequeue();
                --_totalSize;
            }

            return item;
        }

        public T Peek()
        {
            lock (_dataLock)
            {
                Validate.AssertIsFalse<InvalidOperationException>(IsEmpty);

                Queue<T> priorityQueue = _data.Values.Where(q => q.Count > 0).FirstOrDefault();

                if (priorityQueue != null)
                    return priorityQueue.Peek();
            }

            throw new InvalidOperationException();
        }

        public void Clear()
        {
            lock (_dataLock)
            {
                // Clear drops the level queues as well, so later Enqueue calls recreate them.
                _data.Clear();
                _totalSize = 0;
            }
        }

        public int Count
        {
            get
            {
                int count;

                lock (_dataLock)
                {
                    count = _totalSize;
                }

                return count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                bool isEmpty;

                lock (_dataLock)
                {
                    isEmpty = (_totalSize == 0);
                }

                return isEmpty;
            }
        }
    }
}
