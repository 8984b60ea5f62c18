/*
 * Runs queued actions one at a time, in the order they were queued, on one long-running task.
 * BeginInvoke is the producer and Run is the consumer loop; they share _queue under _queueLock,
 * and _ewh wakes the consumer when work arrives. Actions queued before Start wait until it is
 * called. Dispose cancels the loop and wakes it so it can exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Torrora.Common.Utilities
{
    public class ActionDispatcherThread : DisposableBase
    {
        private readonly Queue<Action> _queue;
        private readonly Task _task;
        private readonly CancellationTokenSource _cancelToken;
        private readonly ManualResetEventSlim _ewh;
        private readonly object _queueLock = new object();

        public ActionDispatcherThread()
        {
            _queue = new Queue<Action>();
            _cancelToken = new CancellationTokenSource();
            _task = new Task(Run, _cancelToken.Token, TaskCreationOptions.LongRunning);
            _ewh = new ManualResetEventSlim(false);
        }

        public void BeginInvoke(Action action)
        {
            lock (_queueLock)
            {
                _queue.Enqueue(action);

                // The event is set only when the queue goes from empty to one item. While the loop
                // drains the queue, _ewh stays set, because it is reset only when the loop finds
                // the queue empty.
                if (_queue.Count == 1)
                    _ewh.Set();
            }
        }

        public void Start()
        {
            _task.Start();
        }

        public void Stop()
        {
            // Stop only requests cancellation. The loop sees it at its next check, after the
            // current wait or action returns.
            _cancelToken.Cancel();
        }

        private void Run()
        {
            while (!_cancelToken.IsCancellationRequested)
            {
                _ewh.Wait();

                // Dispose sets _ewh right after cancelling, so this check lets the loop return
                // without running any actions still queued.
                if (_cancelToken.IsCancellationRequested)
                    // we have been canceled
                    return;

                Action workItem;

                lock (_queueLock)
                {
                    if (_queue.Count > 0)
                        workItem = _queue.Dequeue();
                    else
                    {
                        // The reset happens under the same lock as BeginInvoke's Set. An enqueue
                        // therefore cannot fall between the empty check and the reset and leave an
                        // item waiting with the event cleared.
                        _ewh.Reset();
                        continue;
                    }
                }

                // outside of the lock so that producers can produce!
                try
                {
                    workItem();
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop goes on, so one failing action does not
                    // stop the actions queued after it.
                    Trace.TraceError(ex.ToString());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancelToken.Cancel();
                _ewh.Set();
            }

            base.Dispose(disposing);
        }
    }
}
