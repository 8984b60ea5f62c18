using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Represents a thread-safe First-In First-Out(FIFO) collection for arbitrary objects.
    /// </summary>
    public class SynchronizedQueue<T> : ICollection
    {
        /// <summary>
        /// The queue container.
        /// </summary>
        protected List<T> m_queue;

        /// <summary>
        /// Thread synchronization synchronizes access to the queue container.
        /// </summary>
        protected readonly object m_queueLock;

        /// <summary>
        /// The task queue event to signal that there's a task queued.
        /// </summary>
        protected AutoResetEvent m_queueEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizedQueue"/> class.
        /// </summary>
        public SynchronizedQueue()
        {
            m_queueLock = new object();
            m_queue = new List<T>();
            // Starts unsignalled because the queue starts empty.
            m_queueEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Gets the number of elements contained in the<see cref="T:System.Collections.Queue"/>.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;

                lock (m_queueLock)
                {
                    count = m_queue.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Removes all objects from the<see cref="SynchronizedQueue"/>.
        /// </summary>
        public void Clear()
        {
            lock(m_queueLock)
            { 
                // Clearing does not reset the queue event, so a waiter can wake to an empty queue
                // and fail in Dequeue.
                m_queue.Clear();
            }
        }

        /// <summary>
        /// Determines whether a value is in the<see cref="T:System.Collections.Queue"/>.
        /// </summary>
        public bool Contains(T item)
        {
            bool contains = false;
            
            lock (m_queueLock)
            {
                contains = m_queue.Contains(item);
            }

            return contains;
        }

        /// <summary>
        /// Copies the elements stored in the<see cref="T:System.Collections.Queue"/>to a new array.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (m_queueLock)
            {
                m_queue.CopyTo(array, arrayIndex);
            }
        }

        /// <summary>
        /// Removes and returns the object at the beginning of the<see cref="T:System.Collections.Queue"/>.
        /// </summary>
        public T Dequeue()
        {
            T result;

            lock (m_queueLock)
            {
                // First throws InvalidOperationException on an empty queue; callers must wait on
                // QueueEvent or check Count first.
                T item = m_queue.First();

                m_queue.RemoveAt(0);

                // The auto-reset event cleared when a waiter woke, so it is set again here to keep
                // waking until the queue empties.
                if (m_queue.Count > 0)
                {
                    m_queueEvent.Set();
                }

                result = item;
            }
    
            return result;
        }

        /// <summary>
        /// Adds an object to the end of the<see cref="T:System.Collections.Queue"/>.
        /// </summary>
        /// <param name="item">The object to add to the<see cref="T:System.Collections.Queue"/>.The value can be null for reference types.</param>
        public void Enqueue(T item)
        {
            lock (m_queueLock)
            {
                m_queue.Add(item);

                // Only the empty-to-non-empty transition signals; later items rely on Dequeue
                // re-setting the event.
                if (m_queue.Count == 1)
                {
                    m_queueEvent.Set();
                }
            }
        }

        /// <summary>
        /// Returns the object at the beginning of the<see cref="T:System.Collections.Queue"/>without removing it.
        /// </summary>
        /// <returns>The object at the beginning of the <see cref="T:System.Collections.Queue"/>.</returns>
        public T Peek()
        {
            T result;

            lock (m_queueLock)
            {
                // Throws on an empty queue in the same way as Dequeue.
                T item = m_queue.First();

                result = item;
            }

            return result;
        }

        /// <summary>
        /// Copies the <see cref="T:System.Collections.Queue"/> elements to a new array.
        /// </summary>
        public T[] ToArray()
        {
            T[] result;

            lock (m_queueLock)
            {
                result = m_queue.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Sets the capacity to the actual number of elements in the <see cref="T:System.Collections.Queue"/>,if that number is less than 90 percent of current capacity.
        /// </summary>
        public void TrimExcess()
        {
            lock (m_queueLock)
            {
                m_queue.TrimExcess();
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specified object from the <see cref="T:System.Collections.Queue"/>.
        /// </summary>
        public bool Remove(T item)
        {
            bool removed = false;

            lock (m_queueLock)
            {
                // Removing an item does not touch the event, so the event can stay set after the
                // last item is removed this way.
                removed = m_queue.Remove(item);
            }

            return removed;
        }

        /// <summary>
        /// Performs the action specified for every item in the list.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        public void ForEach(Action<T> action)
        {
            lock (m_queueLock)
            {
                foreach(T item in m_queue)
                {
                    // The action runs inside the lock; calling back into this queue from it works
                    // since the lock is reentrant, but blocking on another thread that uses the
                    // queue deadlocks.
                    action(item);
                }
            }
        }

        /// <summary>
        /// Removes all items that match the predicate.
        /// </summary>
        /// <param name="pred">Predicate invoked for each element to decide if it should be removed.</param>
        public void RemoveAll(Predicate<T> pred)
        {
            lock (m_queueLock)
            {
                // The predicate also runs under the lock, and the event is not reset when the
                // queue becomes empty.
                m_queue.RemoveAll(qi => pred(qi));
            }
        }

        /// <summary>
        /// The object lock used to synchronize access to
        /// to the queue from multiple thread for mutation.
        /// </summary>
        public object SyncRoot
        {
            get 
            {
                // Exposing the internal lock lets callers group several operations atomically with
                // the same monitor.
                return m_queueLock;
            }
        }

        /// <summary>
        /// Gets a value indicating if the collection is synchronized safe for access form 
        /// multiple threads; always true for the sync queue.
        /// </summary>
        public bool IsSynchronized
        {
            get 
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the elements of the SynchronizedQueue to an existing Array, starting at a particular index.
        /// </summary>
        /// <param name="array">Destination object.</param>
        /// <param name="index">destination index.</param>
        public void CopyTo(Array array, int index)
        {
            lock (m_queueLock)
            {
                ((ICollection)m_queue).CopyTo(array, index);
            }
        }

        /// <summary>
        /// The event signaled when the queue is not empty and there are
        /// items contained.
        /// </summary>
        public WaitHandle QueueEvent
        {
            get { return m_queueEvent; }
        }

        /// <summary>
        /// Returns an enumerator over a snapshot of this object.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy, so later changes to the queue do not invalidate or affect the
            // enumeration.
            return ToArray().GetEnumerator();
        }
    }
}
