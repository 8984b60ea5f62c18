using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Torrora.Common.Utilities;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Manages a pool of task runners.
    /// </summary>
    public class RunnerPool : DisposableBase
    {
        /// <summary>
        /// Slot index to runner; a null value is an empty slot whose runner is created on first
        /// use.
        /// </summary>
        private readonly IDictionary<int, Runner> _runnerPool;
        private readonly object _runnerPoolLock = new object();

        private readonly string _name;
        /// <summary>
        /// Guards only the round-robin counter, so picking a slot does not need the pool lock.
        /// </summary>
        private readonly object _nextRunnerLock = new object();

        private readonly int _numberOfThreads;

        private readonly IWorkCollectionFactory _workCollectionFactory;

        private readonly IThrottler _throttler;

        private bool _isIdleTimerStarted;
        private bool _isDisposed;

        private bool _isCompleteState;

        /// <summary>
        /// Retires runners that have stayed idle and have no work queued.
        /// </summary>
        private readonly Timer _idleRunnerTimer;

        private int _nextRunner;

        /// <summary>
        /// Milliseconds.
        /// </summary>
        public const int RunnerSleepPeriodWhenIdle = 1000;

        /// <summary>
        /// Milliseconds. The timer fires at this interval and a runner must be idle longer than it,
        /// so an idle runner can survive for up to about twice this time.
        /// </summary>
        public const int MaximumRunnerIdleTime = 20 *1000;

        /// <summary>
        /// Creates a runner pool with the specified name and number of threads.
        /// </summary>
        /// <remarks>Internally creates the runner pool using the <see cref="WorkQueueFactory"/> and the <see cref="NullThrottler"/>.</remarks>
        /// <param name="name">The name used to generate names for the background threads.</param>
        /// <param name="numberOfThreads">The number of threads contained in the <see cref="RunnerPool"/>.</param>
        public RunnerPool(string name, int numberOfThreads) : this(name, numberOfThreads, new WorkQueueFactory(), new NullThrottler())
        {
        }

        /// <summary>
        /// Creates a runner pool with the specified name and number of threads, the work scheduling algorithm, and the work throttling algorithm.
        /// </summary>
        /// <param name="name">The name used to generate names for the background threads.</param>
        /// <param name="numberOfThreads">The number of threads contained in the <see cref="RunnerPool"/>.</param>
        /// <param name="workCollectionFactory">Creates the collection that will act as the work queue for a <see cref="Runner"/>.</param>
        /// <param name="throttler">Tells the <see cref="Runner"/> when it should pause work. Pausing work is intended to be an optimization so that throw-away work does not get done.</param>
        public RunnerPool(string name, int numberOfThreads, IWorkCollectionFactory workCollectionFactory, IThrottler throttler)
        {
            // A zero count would leave no slots for GetNextRunner to hand out.
            Validate.ParamGreaterThanZero(numberOfThreads, "numberOfThreads");

            _name = name;
            _numberOfThreads = numberOfThreads;

            _workCollectionFactory = workCollectionFactory;

            _throttler = throttler;

            _idleRunnerTimer = new Timer();
            _idleRunnerTimer.Interval = MaximumRunnerIdleTime;
            _idleRunnerTimer.Elapsed += OnCleanupIdleRunnersElapsed;

            _runnerPool = new Dictionary<int, Runner>();

            // Fills every slot 0..numberOfThreads-1 with null so the indexer in Schedule always
            // finds its key.
            InitializeRunnerPool();
        }

        /// <summary>
        /// Gets the value indicating whether or not this <see cref="RunnerPool"/> is has any active tasks.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                lock (_runnerPoolLock)
                {
                    // The pool counts as idle only when every slot is empty, whether or not its
                    // runner still has queued work.
                    return !_runnerPool.Values.Any(task => task != null);
                }
            }
        }

        /// <summary>
        /// Adds the specified unit of work to the runner pool.
        /// </summary>
        /// <param name="work">The work to be done.</param>
        public void Schedule(IWork work)
        {
            // Taken before the pool lock; the slot is only read under the lock, so a concurrent
            // CompleteWait may reset the counter in between.
            var runnerIndex = GetNextRunner();

            lock (_runnerPoolLock)
            {
                // After disposal, work is dropped silently rather than throwing.
                if (_isDisposed)
                {
                    return;
                }

                if (_isCompleteState)
                {
                    throw new InvalidOperationException("The pool is attempting to complete all current work.");
                }

                // The timer starts lazily on the first work and is stopped again once every slot
                // is empty.
                if (!_isIdleTimerStarted)
                {
                    _idleRunnerTimer.Start();
                    _isIdleTimerStarted = true;
                }

                if (_runnerPool[runnerIndex] == null)
                {
                    var runnerName = string.Format("{0}_{1}", _name, runnerIndex);
                    var workCollection = _workCollectionFactory.Create();

                    var runner = new Runner(runnerName, workCollection, _throttler);

                    _runnerPool[runnerIndex] = runner;
                    // The runner goes into the slot before it starts, so a second call for the
                    // same slot reuses it instead of creating another.
                    runner.RunOnThreadPool();
                }

                // Touch comes before Schedule so the throttler sees the activity before the runner
                // can pick up the work.
                _throttler.Touch();

                _runnerPool[runnerIndex].Schedule(work);
            }
        }

        /// <summary>
        /// Signals all runners to finish any work that has been scheduled.
        /// </summary>
        /// <remarks>
        /// In the current implementation this function blocks.
        /// </remarks>
        public void CompleteWait()
        {
            // Returns at once when the pool is disposed or has no runners, without entering the
            // complete state.
            lock (_runnerPoolLock)
            {
                if (_isDisposed || IsIdle)
                {
                    return;
                }

                // While this is set, Schedule throws and the idle timer does nothing, so the set
                // of runners stays fixed during the wait.
                _isCompleteState = true;
                _idleRunnerTimer.Stop();
                _isIdleTimerStarted = false;

                foreach (var runner in _runnerPool.Values)
                {
                    if (runner != null)
                    {
                        runner.Complete();
                    }
                }
            }

            // The wait runs outside the lock so Dispose and the idle timer can still take it;
            // holding it here would block them until every runner ends.
            WaitForRunnersToComplete();

            lock (_runnerPoolLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Ended runners are dropped by resetting every slot to null and the round-robin
                // counter to 0.
                InitializeRunnerPool();

                _isCompleteState = false;
            }
        }

        /// <summary>
        /// Initializes the runner pool with placeholders for the workers that will do all the work.
        /// </summary>
        /// <remarks>
        /// Setting the worker collection to <c>null</c> assumes that the caller already holds the appropriate lock.
        /// </remarks>
        private void InitializeRunnerPool()
        {
            // Each slot is overwritten, so this also discards runners left from an earlier round.
            for (var i = 0; i < _numberOfThreads; i++)
            {
                _runnerPool[i] = null;
            }

            _nextRunner = 0;
        }

        /// <summary>
        /// Determines which <see cref="Runner"/> has the next work scheduled for it.
        /// </summary>
        /// <returns>The next runner that will have work scheduled for it.</returns>
        private int GetNextRunner()
        {
            int nextRunner;

            lock (_nextRunnerLock)
            {
                // Hands out 0,1,...,n-1 and then wraps; for 3 threads the sequence is 0, 1, 2, 0,
                // 1.
                nextRunner = _nextRunner++;

                if (_nextRunner == _numberOfThreads)
                {
                    _nextRunner = 0;
                }
            }

            return nextRunner;
        }

        /// <summary>
        /// Responds to the idle runner clean up timer expiring.
        /// </summary>
        /// <param name="sender">This sender.</param>
        /// <param name="e">Event arguments.</param>
        /// <remarks>
        /// This is intended to be a cheap way to clean-up <see cref="Runner"/> instances that
        /// are no longer useful because their task collection is empty.
        /// </remarks>
        private void OnCleanupIdleRunnersElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_runnerPoolLock)
            {
                // Runners being completed are left alone so CompleteWait can still wait on them.
                if (_isDisposed || _isCompleteState)
                {
                    return;
                }

                for (var index = 0; index < _numberOfThreads; index++)
                {
                    var runner = _runnerPool[index];

                    // Both conditions must hold: a runner that still has queued work is kept
                    // however long it has been idle.
                    if (runner != null && runner.IdleTime > MaximumRunnerIdleTime && runner.WorkLoad == 0)
                    {
                        runner.Cancel();
                        _runnerPool[index] = null;
                    }
                }

                // Stopping here lets Schedule restart the timer when the next work arrives.
                if (IsIdle)
                {
                    _idleRunnerTimer.Stop();
                    _isIdleTimerStarted = false;
                }
            }
        }

        /// <summary>
        /// Waits for all <see cref="Runner"/> instances to signal that they are finished.
        /// </summary>
        private void WaitForRunnersToComplete()
        {
            // Called without the lock; _isCompleteState keeps Schedule and the timer from changing
            // the slots, and they are copied under the lock because Dispose can still clear them.
            Runner[] runners;
            lock (_runnerPoolLock)
            {
                runners = _runnerPool.Values.ToArray();
            }

            foreach (var runner in runners)
            {
                if (runner != null)
                {
                    runner.IsEndedWait();
                }
            }
        }

        /// <summary>
        /// Cleans up the referred resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the object is being disposed. <c>False</c> indicates that the object is being finalized.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_runnerPoolLock)
                {
                    // Set first so Schedule, CompleteWait and the timer callback all return early
                    // from now on.
                    _isDisposed = true;
                    _idleRunnerTimer.Stop();
                    _idleRunnerTimer.Dispose();

                    foreach (var runner in _runnerPool.Values)
                    {
                        if (runner != null)
                        {
                            runner.Cancel();
                        }
                    }

                    // Clearing removes every key, so Schedule must stay behind the _isDisposed
                    // check after this point.
                    _runnerPool.Clear();

                    // The pool disposes the throttler it was given, so one throttler must not be
                    // shared with another owner.
                    _throttler.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
