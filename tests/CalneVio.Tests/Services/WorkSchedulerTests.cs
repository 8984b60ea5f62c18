/*
 * Drives DesktopWorkScheduler with file-transfer items from DesktopWorkItemFactory, whose action
 * gets the item's parameter. Scheduled items start a session: WorkQueueBusyEvent fires, the items
 * run one at a time in scheduling order, and WorkQueueIdleEvent fires once the queue is empty. The
 * tests also show that an item scheduled as a session ends still runs, and that CancelAllWorkItems
 * skips queued items and tells their parameter. A throwing item is marked faulted while the
 * session goes on. Handlers append to shared lists under a lock because the events are raised
 * while the test thread waits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalneVio.Services.Common.Scheduler;
using log4net;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class WorkSchedulerTests
    {
        /// <summary>
        /// Passed as a pending item's parameter. The flag shows that the scheduler called
        /// ExecuteCancel on it when all work was cancelled.
        /// </summary>
        private class CancellableParameter : ICancellableWork
        {
            public bool Cancelled;

            public void ExecuteCancel()
            {
                Cancelled = true;
            }
        }

        [Fact]
        public void RunsItemsInOrderBetweenBusyAndIdle()
        {
            var events = new List<string>();
            var idle = new ManualResetEventSlim();
            var factory = new DesktopWorkItemFactory(new EmptyLog());
            var scheduler = new DesktopWorkScheduler(new EmptyLog());
            scheduler.WorkQueueBusyEvent += (s, e) => { lock (events) events.Add("busy"); };
            scheduler.WorkQueueIdleEvent += (s, e) => { lock (events) events.Add("idle"); idle.Set(); };

            Action<object> record = p => { lock (events) events.Add((string)p); };
            // Schedule returns true once the item is accepted. The parameter is the item's name,
            // so record appends "a", "b" and "c" as each runs.
            foreach (var name in new[] { "a", "b", "c" })
                Assert.True(scheduler.Schedule(factory.CreateFileTransferWorkItem(name, null, record, name, CancellationToken.None)));

            Assert.True(idle.Wait(10000));
            // Busy is raised once before the first item and idle once after the last, with no
            // events between items.
            Assert.Equal(new[] { "busy", "a", "b", "c", "idle" }, events);
            Assert.False(scheduler.IsWorkQueueBusy);

            // An item that arrives as the session ends (after its last empty check) still runs.
            var late = new ManualResetEventSlim();
            bool lateSent = false;
            // The test takes a null item as the moment the session is ending and schedules one
            // more item right then. lateSent limits this to a single extra item even if null is
            // reported again.
            scheduler.WorkItemChangedEvent += (s, item) =>
            {
                if (item == null && !lateSent)
                {
                    lateSent = true;
                    scheduler.Schedule(factory.CreateFileTransferWorkItem("late", null, p => late.Set(), null, CancellationToken.None));
                }
            };
            // Scheduling "d" opens a new session, whose end raises the null change that triggers
            // the late item.
            Assert.True(scheduler.Schedule(factory.CreateFileTransferWorkItem("d", null, record, "d", CancellationToken.None)));
            Assert.True(late.Wait(10000));
            scheduler.Dispose();
        }

        [Fact]
        public void CancelAllWorkItemsSkipsPendingItems()
        {
            var started = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var idle = new ManualResetEventSlim();
            bool pendingRan = false;
            var factory = new DesktopWorkItemFactory(new EmptyLog());
            var scheduler = new DesktopWorkScheduler(new EmptyLog());
            scheduler.WorkQueueIdleEvent += (s, e) => idle.Set();

            // The running item blocks on gate until the test releases it, which keeps the
            // scheduler busy so that pending can only wait in the queue.
            var running = factory.CreateFileTransferWorkItem("running", null, p => { started.Set(); gate.Wait(); }, null, CancellationToken.None);
            var pendingCancel = new CancellationTokenSource();
            var parameter = new CancellableParameter();
            var pending = factory.CreateFileTransferWorkItem("pending", null, p => pendingRan = true, parameter, pendingCancel.Token);
            // A subscriber stops the work it owns when the scheduler cancels it.
            pending.CancelledBySchedulerEvent += (s, e) => pendingCancel.Cancel();

            scheduler.Schedule(running);
            // Pending is scheduled only after running has started, so it is certainly queued
            // behind it rather than running.
            Assert.True(started.Wait(20000));
            scheduler.Schedule(pending);
            // Cancelling while running is still blocked, then opening the gate, lets running
            // finish normally. Pending is dropped: its action never runs, and its parameter's
            // ExecuteCancel is called.
            scheduler.CancelAllWorkItems();
            gate.Set();

            Assert.True(idle.Wait(10000));
            Assert.False(pendingRan);
            Assert.True(parameter.Cancelled);
            Assert.True(running.IsCompleted);
            scheduler.Dispose();
        }

        [Fact]
        public void ThrowingItemEndsAndTheSessionGoesOnToTheNextItem()
        {
            var events = new List<string>();
            var idle = new ManualResetEventSlim();
            var factory = new DesktopWorkItemFactory(new EmptyLog());
            var scheduler = new DesktopWorkScheduler(new EmptyLog());
            scheduler.WorkQueueBusyEvent += (s, e) => { lock (events) events.Add("busy"); };
            scheduler.WorkQueueIdleEvent += (s, e) => { lock (events) events.Add("idle"); idle.Set(); };
            scheduler.WorkItemEndedEvent += (s, item) => { lock (events) events.Add(item.BriefDescription); };

            // The IOException thrown by the action ends this item as faulted, not the session.
            var failing = factory.CreateFileTransferWorkItem("failing", null, p => { throw new System.IO.IOException("disk"); }, null, CancellationToken.None);
            Assert.True(scheduler.Schedule(failing));
            scheduler.Schedule(factory.CreateFileTransferWorkItem("next", null, p => { }, null, CancellationToken.None));

            Assert.True(idle.Wait(10000));
            // WorkItemEndedEvent reports the failing item as well, so both items appear, in order,
            // between busy and idle.
            Assert.Equal(new[] { "busy", "failing", "next", "idle" }, events);
            Assert.True(failing.IsFaulted);
            scheduler.Dispose();
        }
    }
}
