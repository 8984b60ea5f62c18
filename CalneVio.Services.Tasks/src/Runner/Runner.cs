using System;
using System.Threading;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>A task runner executes work tasks as they are submitted.</summary>
    /// <remarks>
    /// A single runner can execute multiple tasks concurrently.  A runner can be
    /// completed after which it will execute any remaining work submitted to it
    /// after which it will end itself.
    /// </remarks>
    class Runner : Task
    {
        #region Fields
        private readonly IWorkCollection _work;
        private readonly IThrottler _throttler;
        private readonly EventWaitHandle _evt;
        
        private double _idleTime;
        private IWork _currentWork;
        private bool _isCompleteState;

        private readonly object _idleTimeLock = new object();
        private readonly object _currentWorkLock = new object();
        private readonly object _isCompleteStateLock = new object();
        #endregion
        #region Constructor
        /// <summary>
        /// This ctor takes a work collection and a throttle.
        /// </summary>
        /// <param name="name">Associates a string name to the task.</param>
        /// <param name="work">The collection type we need.</param>
        /// <param name="throttler">The throttle applied before processing work.</param>
        internal Runner(string name, IWorkCollection work, IThrottler throttler) : base(name)
        {
            _work = work;
            _throttler = throttler;
            // Auto reset so that each signal wakes the worker loop once.
            _evt = new EventWaitHandle(false, EventResetMode.AutoReset);
            AddOperation(ProcessWork);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The amount of queued work to be done.
        /// </summary>
        public int WorkLoad
        {
            get { return _work.Count; }
        }

        /// <summary>
        /// The amount of time that has gone by with out work.
        /// </summary>
        public double IdleTime
        {
            get
            {
                double result;
                lock (_idleTimeLock)
                {
                    result = _idleTime;
                }
                return result;
            }
        }
        #endregion

        #region Scheduling
        /// <summary>
        /// Schedule a work item to be run.
        /// </summary>
        /// <param name="work">The given work item.</param>
        public void Schedule(IWork work)
        {
            // The same lock guards the complete flag and the check-then-add, so no work is
            // accepted after Complete is called.
            lock (_isCompleteStateLock)
            {
                if (_isCompleteState)
                {
                    throw new InvalidOperationException("Task is in the complete work state.");
                }
                // The worker is only signalled when the collection was empty, because with work
                // queued it is already draining rather than waiting.
                if (_work.Count == 0)
                {
                    _evt.Set();
                }
                _work.Add(work);
            }
        }

        /// <summary>
        /// Transition the task into the a complete state, yet allows it to continue executing
        /// submitted work.  All submitted work must be completed before the task will end.
        /// This means that the task will execute work submitted while a Complete was
        /// called.  However, once the task is in this completing state, no more work
        /// may be submitted to it.
        /// </summary>
        public void Complete()
        {
            lock (_isCompleteStateLock)
            {
                _isCompleteState = true;
                _evt.Set();
            }
        }
        #endregion

        #region Runner Cancellation

        public override void Cancel()
        {
            base.Cancel();
            // Complete after cancel ensures ProcessWork returns without waiting on new work.
            Complete();
            lock (_currentWorkLock)
            {
                // The running item is cancelled too, so Runner cancellation reaches work already
                // started.
                if (_currentWork != null)
                {
                    _currentWork.Cancel();
                }
            }
        }
        #endregion

        #region Processing Tasks
        /// <summary>
        /// Process the collection of work items.
        /// </summary>
        private void ProcessWork()
        {
            while (!IsCancelRequested)
            {
                while (!IsCancelRequested && _work.Count > 0)
                {
                    lock (_idleTimeLock)
                    {
                        _idleTime = 0.0;
                    }
                    // The throttler may block here before each batch; cancellation is checked
                    // again afterwards because the wait can be long.
                    _throttler.WaitToStabilize();
                    if (IsCancelRequested)
                    {
                        return;
                    }
                    foreach (IWork itm in _work.Next())
                    {
                        if (!Run(itm))
                        {
                            return;
                        }
                    }
                }
                // The empty check and the reset share the lock with Schedule, so a signal from a
                // concurrent Schedule is not lost between them.
                lock (_isCompleteStateLock)
                {
                    // The runner ends only when it is completing and no work remains, so work
                    // queued before Complete still runs.
                    if (_work.Count == 0)
                    {
                        if (_isCompleteState)
                        {
                            return;
                        }
                        _evt.Reset();
                    }
                }
                DateTime start = DateTime.Now;
                // The one-second timeout bounds the wait, so idle time grows in roughly one-second
                // steps and cancellation is noticed even without a signal.
                _evt.WaitOne(RunnerPool.RunnerSleepPeriodWhenIdle);
                TimeSpan interval = DateTime.Now - start;
                lock (_idleTimeLock)
                {
                    // Idle time adds up across empty waits and is reset to zero when work is next
                    // taken.
                    _idleTime += interval.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Executes a work item.
        /// </summary>
        /// <param name="work">The work item to run.</param>
        /// <returns>False if a cancel was requested.</returns>
        private bool Run(IWork work)
        {
            lock (_currentWorkLock)
            {
                // Checking cancel and setting the current work under the same lock as Cancel means
                // the item is either cancelled by Cancel or never started.
                if (IsCancelRequested)
                {
                    return false;
                }
                _currentWork = work;
            }
            work.Run();
            lock (_currentWorkLock)
            {
                _currentWork = null;
            }
            return !IsCancelRequested;
        }
        #endregion
    }
}
