using System;
using System.Threading;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Runs queued items one at a time on a single dedicated thread, in queue order.
    /// </summary>
    public class QueueWorkThread<T>
    {
        private SynchronizedQueue<T> m_queueWork;
        private ManualResetEvent m_eventStop;
        private String m_threadId;
        private Thread m_thread;
        private HandleWorkDelegate<T> m_workDelegate;

        public QueueWorkThread(String threadId,
                               HandleWorkDelegate<T> workDelegate)
        {
            m_threadId = threadId;
            m_queueWork = new SynchronizedQueue<T>();
            m_eventStop = new ManualResetEvent(false);
            m_workDelegate = workDelegate;
            // The thread is created but not started; Start can be called only once, because a
            // Thread cannot be restarted.
            m_thread = new Thread(new ThreadStart(ThreadProc));
        }

        public void QueueWork(T work)
        {
            m_queueWork.Enqueue(work);
        }
        
        public void RemoveWork(Predicate<T> removePredicate)
        {
            m_queueWork.RemoveAll(removePredicate);
        }
        
        public void Start()
        {
            m_thread.Start();
        }

        public void Stop()
        {
            m_eventStop.Set();
            // Blocks until the current item finishes, so Stop must not be called from inside the
            // work delegate or it waits on itself.
            m_thread.Join();
        }

        public void SignalToStop()
        {
            m_eventStop.Set();
        }

        public bool IsRunning
        {
            get
            {
                return m_thread.IsAlive;
            }
        }

        private void ThreadProc()
        {
            // The stop event comes first, so when both are signalled WaitAny returns 0 and
            // stopping wins over pending work.
            WaitHandle[] waitHandle = new WaitHandle[] { m_eventStop, m_queueWork.QueueEvent };

            while (true)
            {
                int waitHandleResult = WaitHandle.WaitAny(waitHandle);

                // WaitAny is 0-based so we know if it's waitHandle[0] it's raising the event to stop
                if (waitHandleResult == 0)
                    return;

                // Otherwise it's a work item we're signalling that's available for processing
                T work = default(T);
                try
                {
                    work = m_queueWork.Dequeue();
                }
                catch (InvalidOperationException)
                {
                    // There was work in the queue but it was deleted prior to us
                    // getting a chance to process it...skip it and move on.
                    continue;
                }

                // An exception thrown here is not caught, so it ends the thread.
                m_workDelegate(work);
            }
        }
    }
}
