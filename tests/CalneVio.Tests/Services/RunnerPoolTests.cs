/*
 * Checks that a RunnerPool with one runner and MostRecentOnlyWorkFactory runs only the newest of
 * the jobs scheduled while its runner is busy. RecordedWork adds its name to a shared list when
 * run, signals Started and then blocks on Release, so the test can hold the single runner on the
 * first job while it schedules two more.
 */
using System.Collections.Generic;
using System.Threading;
using CalneVio.Services.Tasks.Runner;
using Xunit;

namespace CalneVio.Tests.Services
{
    public class RunnerPoolTests
    {
        private class RecordedWork : IWork
        {
            private readonly string _name;
            private readonly List<string> _ran;
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            /// <summary>
            /// Created set, so every job except the one that resets it returns from Run at once.
            /// </summary>
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim(true);

            public RecordedWork(string name, List<string> ran)
            {
                _name = name;
                _ran = ran;
            }

            public void Run()
            {
                // The list is written from the pool's thread, hence the lock.
                lock (_ran) _ran.Add(_name);
                Started.Set();
                Release.Wait();
            }

            public void Cancel()
            {
            }
        }

        [Fact]
        public void MostRecentOnlyPoolDropsSupersededWork()
        {
            var ran = new List<string>();
            var first = new RecordedWork("first", ran);
            // Resetting Release makes first block inside Run, keeping the only runner busy while
            // the next two jobs are queued.
            first.Release.Reset();
            var superseded = new RecordedWork("superseded", ran);
            var latest = new RecordedWork("latest", ran);

            using (var pool = new RunnerPool("recent", 1, new MostRecentOnlyWorkFactory(), new Throttler(50)))
            {
                pool.Schedule(first);
                Assert.True(first.Started.Wait(20000));
                pool.Schedule(superseded);
                pool.Schedule(latest);
                first.Release.Set();

                Assert.True(latest.Started.Wait(20000));
            }

            // "superseded" is missing from the list: it was replaced by "latest" before the runner
            // was free.
            Assert.Equal(new[] { "first", "latest" }, ran);
        }
    }
}
