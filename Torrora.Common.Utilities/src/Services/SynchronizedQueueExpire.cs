using System;
using System.Collections.Generic;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A thread-safe first-in first-out queue whose items may carry an expiry time. An item that is
    /// still waiting when its ExpireDate has passed is dropped from the queue and its OnExpired
    /// handler is called. The item last returned by Peek is the one being worked on and does not
    /// expire; it leaves the queue through Remove.
    /// </summary>
    public class SynchronizedQueueExpire<T> where T : class, SynchronizedQueueExpire<T>.IExpire
    {
        public delegate void HandleExpired(T item);

        public interface IExpire
        {
            /// <summary>Null means the item never expires.</summary>
            DateTime? ExpireDate { get; }

            HandleExpired OnExpired { get; }
        }

        protected readonly List<T> m_queue = new List<T>();
        protected readonly object m_queueLock = new object();
        private T m_peeked;

        public int Count
        {
            get
            {
                RemoveExpired();
                lock (m_queueLock)
                {
                    return m_queue.Count;
                }
            }
        }

        public virtual void Enqueue(T item)
        {
            lock (m_queueLock)
            {
                m_queue.Add(item);
            }
        }

        /// <summary>
        /// Returns the first waiting item without removing it; throws InvalidOperationException when
        /// the queue is empty.
        /// </summary>
        public T Peek()
        {
            RemoveExpired();
            lock (m_queueLock)
            {
                if (m_queue.Count == 0)
                {
                    throw new InvalidOperationException("The queue is empty.");
                }
                m_peeked = m_queue[0];
                return m_peeked;
            }
        }

        public bool Remove(T item)
        {
            lock (m_queueLock)
            {
                if (ReferenceEquals(item, m_peeked))
                {
                    m_peeked = null;
                }
                return m_queue.Remove(item);
            }
        }

        private void RemoveExpired()
        {
            List<T> expired;
            lock (m_queueLock)
            {
                DateTime now = DateTime.Now;
                expired = m_queue.FindAll(item => !ReferenceEquals(item, m_peeked) && item.ExpireDate.HasValue && item.ExpireDate.Value <= now);
                m_queue.RemoveAll(expired.Contains);
            }

            // The handlers run outside the queue lock, in queue order.
            foreach (T item in expired)
            {
                if (item.OnExpired != null)
                {
                    item.OnExpired(item);
                }
            }
        }
    }

    /// <summary>
    /// A SynchronizedQueueExpire kept in ascending CompareTo order: lower items come out first, and
    /// items that compare equal keep their arrival order.
    /// </summary>
    public class SynchronizedPriorityQueueExpire<T> : SynchronizedQueueExpire<T> where T : class, SynchronizedQueueExpire<T>.IExpire, IComparable<T>
    {
        public override void Enqueue(T item)
        {
            lock (m_queueLock)
            {
                int index = m_queue.FindIndex(queued => item.CompareTo(queued) < 0);
                m_queue.Insert(index < 0 ? m_queue.Count : index, item);
            }
        }
    }
}
