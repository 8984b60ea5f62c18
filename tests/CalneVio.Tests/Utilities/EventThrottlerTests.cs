/*
 * Tests that EventThrottler folds a burst of events into one handler call after its period, and
 * that a held commit does not stall the next burst. It also tests that a sender filter drops
 * events while CombineAndCommit raises at once. ChangeArgs counts its Combine calls, so the raised
 * args show how many events were folded in.
 */
using System;
using System.Threading;
using Torrora.Common.Utilities.Events;
using Xunit;

namespace CalneVio.Tests.Utilities
{
    public class EventThrottlerTests
    {
        public class ChangeArgs : EventArgs, ICombinedEventArgs<ChangeArgs>
        {
            public int Count { get; private set; }

            public bool CombineAndCommit { get; set; }

            // Holds the combine (made under the throttler's lock) until it is set.
            public ManualResetEventSlim Hold { get; set; }

            /// <summary>
            /// Waits on the incoming args' Hold, not this one's, so the test can stall one chosen
            /// combine.
            /// </summary>
            public void Combine(ChangeArgs args)
            {
                if (args.Hold != null)
                    args.Hold.Wait();
                Count++;
            }
        }

        [Fact]
        public void BurstIsRaisedAsOneCombinedEvent()
        {
            int raised = 0;
            ChangeArgs last = null;
            var done = new ManualResetEventSlim();
            var options = new EventThrottlerOptions { PeriodInMs = 200 };

            using (var throttler = new EventThrottler<ChangeArgs>((s, e) => { raised++; last = e; done.Set(); }, options))
            {
                for (int i = 0; i < 10; i++)
                    throttler.OnEventRaised(this, new ChangeArgs());

                Assert.True(done.Wait(20000));
                // The 300 ms wait outlasts another 200 ms period, so a second raise from the same
                // burst would be counted before raised is checked.
                Thread.Sleep(300);
            }

            // Ten events give one raise, and the raised args have a Count of 10.
            Assert.Equal(1, raised);
            Assert.Equal(10, last.Count);

            // A commit that comes as the period elapses does not keep the next burst from being
            // raised when its period ends.
            options = new EventThrottlerOptions { PeriodInMs = 100 };
            using (var throttler = new EventThrottler<ChangeArgs>((s, e) => { last = e; done.Set(); }, options))
            {
                throttler.OnEventRaised(this, new ChangeArgs());
                var hold = new ManualResetEventSlim();
                // The commit runs on its own thread because its combine blocks on hold, and the
                // 500 ms sleep lets the 100 ms period elapse meanwhile.
                var commit = new Thread(() => throttler.OnEventRaised(this, new ChangeArgs { CombineAndCommit = true, Hold = hold }));
                commit.Start();
                Thread.Sleep(500);
                hold.Set();
                commit.Join();
                Thread.Sleep(300);

                done.Reset();
                // One fresh event after the commit must still be raised, with a Count of 1.
                throttler.OnEventRaised(this, new ChangeArgs());
                Assert.True(done.Wait(5000));
                Assert.Equal(1, last.Count);
            }
        }

        [Fact]
        public void FilteredSenderIsDroppedAndCommitRaisesAtOnce()
        {
            int raised = 0;
            object raisedBy = null;
            // The 10 s period outlasts the test, so a raise on the second call can only come from
            // CombineAndCommit.
            var options = new EventThrottlerOptions { PeriodInMs = 10000, SenderFilter = s => s == null };

            using (var throttler = new EventThrottler<ChangeArgs>((s, e) => { raised++; raisedBy = s; }, options))
            {
                throttler.OnEventRaised(null, new ChangeArgs { CombineAndCommit = true });
                Assert.Equal(0, raised);

                throttler.OnEventRaised(this, new ChangeArgs { CombineAndCommit = true });
                Assert.Equal(1, raised);
                Assert.Same(this, raisedBy);
            }
        }
    }
}
