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

            public void Combine(ChangeArgs args)
            {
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
                Thread.Sleep(300);
            }

            Assert.Equal(1, raised);
            Assert.Equal(10, last.Count);
        }

        [Fact]
        public void FilteredSenderIsDroppedAndCommitRaisesAtOnce()
        {
            int raised = 0;
            object raisedBy = null;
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
