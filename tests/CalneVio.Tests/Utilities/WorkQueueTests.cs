/*
 * Covers three queues: QueueWorkThread runs items queued before Start in order,
 * SingleThreadWorkQueue runs each item on its named worker thread and rethrows its failures to the
 * caller, and PriorityQueue orders by level and then by arrival.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Collection;
using Xunit;

namespace CalneVio.Tests.Utilities
{
    public class WorkQueueTests
    {
        [Fact]
        public void QueueWorkThreadRunsItemsInQueueOrder()
        {
            var seen = new List<int>();
            var done = new ManualResetEventSlim();
            // The handler signals done on item 5, the last one queued, so the wait below covers
            // all five items.
            var worker = new QueueWorkThread<int>("test", n => { seen.Add(n); if (n == 5) done.Set(); });

            // Queuing before Start shows that work added to a worker that is not yet running is
            // kept and run in order.
            for (int i = 1; i <= 5; i++)
                worker.QueueWork(i);
            worker.Start();

            Assert.True(done.Wait(20000));
            worker.Stop();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, seen);
            Assert.False(worker.IsRunning);
        }

        [Fact]
        public void SingleThreadWorkQueueRunsItemsOnItsThreadAndHandsBackFailures()
        {
            var queue = new SingleThreadWorkQueue<SingleThreadWorkItem>("sta-worker");
            queue.Start();
            try
            {
                // Each result ends with the name of the thread that ran the delegate, so
                // "a:sta-worker" shows it ran on the queue's thread, not the test thread.
                object first = queue.ExecuteWork(new SingleThreadWorkItem(p => p + ":" + Thread.CurrentThread.Name, "a"));
                object second = queue.ExecuteWork(new SingleThreadWorkItem(p => p + ":" + Thread.CurrentThread.Name, "b"));
                Assert.Equal("a:sta-worker", first);
                Assert.Equal("b:sta-worker", second);

                Assert.Throws<InvalidOperationException>(() =>
                    queue.ExecuteWork(new SingleThreadWorkItem(p => throw new InvalidOperationException(), null)));

                // An item still queued when Stop is called runs before the worker exits.
                var started = new ManualResetEventSlim();
                var gate = new ManualResetEventSlim();
                // This item holds the worker on gate so that the next item stays queued; it runs
                // on its own thread because ExecuteWork waits for the result.
                new Thread(() => queue.ExecuteWork(new SingleThreadWorkItem(p => { started.Set(); return gate.Wait(20000); }, null))) { IsBackground = true }.Start();
                Assert.True(started.Wait(20000));
                object queued = null;
                var waiter = new Thread(() => queued = queue.ExecuteWork(new SingleThreadWorkItem(p => "queued", null))) { IsBackground = true };
                waiter.Start();
                while ((waiter.ThreadState & ThreadState.WaitSleepJoin) == 0) Thread.Sleep(10);
                // Stop is called from another thread, and the loop waits until that thread blocks,
                // so Stop is under way while "queued" is still waiting.
                var stopper = new Thread(() => queue.Stop()) { IsBackground = true };
                stopper.Start();
                while ((stopper.ThreadState & ThreadState.WaitSleepJoin) == 0) Thread.Sleep(10);
                // Releasing the gate lets the worker finish the blocking item and then run the
                // queued one, which the assertions below check.
                gate.Set();
                Assert.True(waiter.Join(10000));
                Assert.Equal("queued", queued);
            }
            finally
            {
                queue.Stop();
            }
        }

        [Fact]
        public void PriorityQueueServesHighestLevelFirstAndFifoWithinALevel()
        {
            var queue = new PriorityQueue<string>();
            // "high" and "medium" are added later but come out first, while "normal1" and
            // "normal2" keep their order, so Enqueue without a level files at Normal.
            queue.Enqueue("normal1");
            queue.Enqueue("high", PriorityLevel.High);
            queue.Enqueue("normal2");
            queue.Enqueue("medium", PriorityLevel.Medium);

            var order = new List<string>();
            while (!queue.IsEmpty)
                order.Add(queue.Dequeue());

            Assert.Equal(new[] { "high", "medium", "normal1", "normal2" }, order);
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Fact]
        public void PriorityQueueKeepsItsCountWhenALevelDequeueFindsNothing()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue("normal");

            // The High level is empty, so this throws, and Count staying 1 shows the failed
            // dequeue removed nothing.
            Assert.Throws<KeyNotFoundException>(() => queue.Dequeue(PriorityLevel.High));

            Assert.Equal(1, queue.Count);
            Assert.Equal("normal", queue.Dequeue(PriorityLevel.Normal));
            Assert.True(queue.IsEmpty);
        }
    }
}
