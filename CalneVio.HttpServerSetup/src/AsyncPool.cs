using System;
using System.Collections.Generic;
using System.Threading;

namespace CalneVio.HttpServerSetup
{
    /// <summary>
    /// Tracks the wait handles of outstanding asynchronous calls, keyed by listener; one listener
    /// can be added only once, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    internal sealed class AsyncPool<T> : IDisposable
    {
        private readonly Dictionary<T, WaitHandle> _listenerHandles;

        public AsyncPool()
        {
            _listenerHandles = new Dictionary<T, WaitHandle>();
        }

        public void Dispose()
        {
            // Disposes only the listeners that implement IDisposable; the wait handles themselves
            // are not closed here.
            foreach (T listener in _listenerHandles.Keys)
            {
                if (listener is IDisposable)
                    ((IDisposable) listener).Dispose();
            }
        }

        public void Add(T listener, IAsyncResult result)
        {
            _listenerHandles.Add(listener, result.AsyncWaitHandle);
        }

        /// <summary>
        /// Waits for any of the event handles to be signaled.
        /// </summary>
        public void WaitForAny()
        {
            int count = _listenerHandles.Count;

            // Early exit for no events.
            if (count < 1)
                return;

            // Create and populate an array of events.
            WaitHandle[] waiters = new WaitHandle[count];
            // Fills the array from the end; the order does not matter because WaitAny returns when
            // any handle is signaled.
            foreach (WaitHandle handle in _listenerHandles.Values)
            {
                count--;
                waiters[count] = handle;
            }

            // Wait for the first event to be signaled.
            WaitHandle.WaitAny(waiters);
        }
    }
}
