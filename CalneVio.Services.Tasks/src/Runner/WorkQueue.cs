using System.Collections.Generic;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Stores <see cref="IWork"/> in the order that it was received. Used by <see cref="RunnerPool"/> to hold <see cref="IWork"/> for a <see cref="Runner"/>.
    /// </summary>
    public class WorkQueue : Queue<IWork>, IWorkCollection
    {
        /// <summary>
        /// Every access through IWorkCollection goes through this lock; calling the Queue members
        /// directly bypasses it.
        /// </summary>
        private readonly object _queueLock = new object();

        /// <summary>
        /// Adds the specified <see cref="IWork"/> to the queue.
        /// </summary>
        /// <param name="item">The work to add.</param>
        void IWorkCollection.Add(IWork item)
        {
            lock (_queueLock)
            {
                this.Enqueue(item);
            }
        }

        /// <summary>
        /// Gets an enumeration of the next <see cref="IWork"/>.
        /// </summary>
        /// <returns>The enumeration of next work.</returns>
        IEnumerable<IWork> IWorkCollection.Next()
        {
            // Yields exactly one item. Callers must first check that Count is above zero, because
            // Queue.Dequeue throws InvalidOperationException on an empty queue.
            yield return SafeDequeue();
        }

        /// <summary>
        /// Gets the number of <see cref="IWork"/> in the <see cref="IWorkCollection"/>.
        /// </summary>
        int IWorkCollection.Count
        {
            get
            {
                lock (_queueLock)
                {
                    // Reads the base Queue count under the lock, not this explicit member again.
                    return this.Count;
                }
            }
        }

        /// <summary>
        /// Provides a threadsafe way to remove a single time of work from the work queue.
        /// </summary>
        /// <returns>The work item that was removed from the front of the work queue.</returns>
        private IWork SafeDequeue()
        {
            IWork temp;

            lock (_queueLock)
            {
                // Throws when the queue is empty, and the exception comes out of the enumerator in
                // Next.
                temp = this.Dequeue();
            }

            return temp;
        }
    }
}
