/*
 * Runs delegates one at a time on one dedicated STA thread for callers on any thread. ExecuteWork
 * queues an item and blocks the caller until the worker has run it, then returns its result or
 * rethrows its exception on the caller's thread. Start must be called before ExecuteWork, or the
 * caller waits forever. Stop lets the worker finish every item already queued and then joins it.
 */
using System;
using System.Threading;

namespace Torrora.Common.Utilities
{
    public class SingleThreadWorkItem
    {
        private ManualResetEvent _completedEvent;
        private readonly SingleThreadWorkDelegate _delegate;
        private readonly object _parameter;
        private Exception _exception;
        private object _result;

        public SingleThreadWorkItem(SingleThreadWorkDelegate fn, object param)
        {
            _delegate = fn;
            _parameter = param;
            _completedEvent = new ManualResetEvent(false);
            _exception = null;
            _result = null;
        }

        public void Execute()
        {
            try
            {
                // An exception is stored rather than thrown so the worker thread keeps running and
                // the waiting caller receives it. The finally block signals completion in both
                // cases.
                _result = _delegate(_parameter);
            }
            catch (Exception e)
            {
                _exception = e;
            }
            finally
            {
                _completedEvent.Set();
            }
        }

        public object WaitForCompletion()
        {
            _completedEvent.WaitOne();
            // The event is closed and dropped after one wait, so each item supports a single
            // WaitForCompletion call.
            _completedEvent.Close();
            _completedEvent = null;

            if (_exception != null)
            {
                throw _exception;
            }

            return _result;
        }
    }

    public class SingleThreadWorkQueue<T> where T : SingleThreadWorkItem
    {
        private SynchronizedQueue<T> _workQueue;
        private Thread _workerThread;
        private ManualResetEvent _stopEvent;
        private readonly object _stopLock = new object();

        public SingleThreadWorkQueue(string threadname)
        {
            _workerThread = new Thread(new ThreadStart(Run));
            _workerThread.Name = threadname;
            _workerThread.SetApartmentState(ApartmentState.STA);
            _workQueue = new SynchronizedQueue<T>();
            _stopEvent = new ManualResetEvent(false);
        }

        public void Start()
        {
            _workerThread.Start();
        }

        public void Stop()
        {
            lock (_stopLock)
            {
                _stopEvent.Set();
            }
            _workerThread.Join();
        }

        public object ExecuteWork(T item)
        {
            lock (_stopLock)
            {
                // Stop takes the same lock, so an item is either rejected here or queued before
                // the stop signal is set. A queued item is then run by the drain loop in Run.
                if (_stopEvent.WaitOne(0))
                {
                    throw new InvalidOperationException("The work queue has been stopped.");
                }
                _workQueue.Enqueue(item);
            }

            return item.WaitForCompletion();
        }

        private void Run()
        {
            // Stop comes first, so when both are signalled WaitAny reports index 0 and the thread
            // runs the items still queued, then exits.
            WaitHandle[] eventsToSignal = new WaitHandle[2] { _stopEvent, _workQueue.QueueEvent };

            Thread.BeginThreadAffinity();

            while (true)
            {
                int signalId = WaitHandle.WaitAny(eventsToSignal);

                if (signalId == 0)
                {
                    // QueueEvent is auto-reset, and Dequeue sets it again while items remain, so
                    // this loop runs until the queue is empty.
                    while (_workQueue.QueueEvent.WaitOne(0))
                    {
                        _workQueue.Dequeue().Execute();
                    }

                    Thread.EndThreadAffinity();

                    break;
                }

                T item = _workQueue.Dequeue();

                item.Execute();
            }
        }
    }
}
