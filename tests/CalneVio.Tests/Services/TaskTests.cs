/*
 * Checks the Tasks library's Task and its thread-pool handler wrappers. Operations queued with
 * AddOperation run in order when Run is called, then the WhenComplete or WhenEnded callbacks run.
 * The state flags, FailureReason and Result then show whether the run succeeded, failed or was
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CalneVio.Services.Tasks;
using Xunit;
using TasksTask = CalneVio.Services.Tasks.Task;

namespace CalneVio.Tests.Services
{
    public class TaskTests
    {
        [Fact]
        public void OperationsRunInOrderToCompleted()
        {
            var ran = new List<int>();
            var task = new TasksTask("ordered");
            task.AddOperation(() => ran.Add(1));
            task.AddOperation(() => ran.Add(2));
            task.WhenComplete(() => ran.Add(3));

            task.Run();

            Assert.True(task.IsSuccessful);
            // A zero timeout still passes because Run has already ended the task, completion
            // callback included, before it returns.
            Assert.True(task.IsEndedWait(0));
            Assert.Equal(new[] { 1, 2, 3 }, ran);
        }

        [Fact]
        public void ThrowingOperationEndsFailedAndSkipsTheRest()
        {
            var failure = new InvalidOperationException("boom");
            bool laterRan = false, endedRan = false;
            var task = new TasksTask("failing");
            task.AddOperation(() => { throw failure; });
            task.AddOperation(() => laterRan = true);
            task.WhenEnded(() => endedRan = true);

            task.Run();

            Assert.True(task.IsFailed);
            Assert.Same(failure, task.FailureReason);
            Assert.False(laterRan);
            Assert.True(endedRan);
            // A failed task's Result throws TaskFailedException, not the operation's own
            // InvalidOperationException, which stays in FailureReason.
            Assert.Throws<CalneVio.Services.Tasks.Exceptions.TaskFailedException>(() => task.Result);
        }

        [Fact]
        public void CancelBeforeRunEndsCanceledWithoutRunningOperations()
        {
            bool operationRan = false, endedRan = false;
            var task = new TasksTask("cancelled");
            task.AddOperation(() => operationRan = true);
            task.WhenEnded(() => endedRan = true);

            // Cancel is called without Run: the ended callback still fires while the queued
            // operation never runs.
            task.Cancel();

            Assert.True(task.IsCancelled);
            Assert.True(task.IsEnded);
            Assert.False(operationRan);
            Assert.True(endedRan);
        }

        [Fact]
        public void HandlerWrappedForThePoolRunsOnEveryCall()
        {
            foreach (Func<EventHandler<EventArgs>, EventHandler<EventArgs>> wrap in new Func<EventHandler<EventArgs>, EventHandler<EventArgs>>[] { TaskDeprecated.HandleOnThreadPool<EventArgs>, TasksTask.HandleOnThreadPool<EventArgs> })
            {
                // The count starts at two, so Wait only succeeds once both calls have reached the
                // wrapped delegate. The wrapped handler can return before the delegate runs, so
                // the first signal is awaited with a spin wait.
                var ran = new CountdownEvent(2);
                EventHandler<EventArgs> handler = wrap((sender, e) => ran.Signal());

                handler(this, EventArgs.Empty);
                Assert.True(SpinWait.SpinUntil(() => ran.CurrentCount == 1, 10000));
                // Let the first call's run end before the second call.
                Thread.Sleep(200);
                handler(this, EventArgs.Empty);

                Assert.True(ran.Wait(10000));
            }
        }
    }
}
