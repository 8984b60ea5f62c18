using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torrora.Common.Utilities.Tasks
{
    /// <summary>
    /// Runs its tasks on a fixed number of single-threaded-apartment threads (for COM objects such as the
    /// media players). Dispose lets queued tasks finish and ends the threads.
    /// </summary>
    public sealed class StaTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly List<Thread> _threads;

        public StaTaskScheduler(int numberOfThreads)
        {
            _threads = Enumerable.Range(0, numberOfThreads).Select(i =>
            {
                var thread = new Thread(() =>
                {
                    foreach (var task in _tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                return thread;
            }).ToList();
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread.GetApartmentState() == ApartmentState.STA && TryExecuteTask(task);
        }

        public override int MaximumConcurrencyLevel
        {
            get { return _threads.Count; }
        }

        public void Dispose()
        {
            _tasks.CompleteAdding();
            foreach (var thread in _threads)
            {
                thread.Join();
            }
            _tasks.Dispose();
        }
    }
}
