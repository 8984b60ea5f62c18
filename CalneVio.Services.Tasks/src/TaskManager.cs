/*
 * Keeps a list of IManagedTask objects and removes the ones that have ended. Removal runs from a
 * timer when a cleanup interval is given; otherwise it runs whenever Add pushes the list past 30
 * entries. Close blocks further adds, then WaitForAllTasks blocks until each listed task has ended
 * and prunes the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CalneVio.Services.Tasks
{
    public class TaskManager
    {
        private readonly IList<IManagedTask> _tasks;
        private readonly string _name;
        private readonly object _lock = new object();
        private Timer _timer;
        private uint _cleanupInterval;
        private bool _isClosed;

        /// <summary>
        /// Count above which Add prunes when no cleanup interval is set; for example, the 31st add
        /// triggers a Cleanup.
        /// </summary>
        private readonly uint _sizeThreshold = 30;

        public TaskManager(string name)
        {
            _name = name;
            _tasks = new List<IManagedTask>();
            _isClosed = false;
            _timer = null;
            _cleanupInterval = 0;
        }

        public TaskManager(string name, uint cleanupInterval)
        {
            _name = name;
            _cleanupInterval = cleanupInterval;
            _tasks = new List<IManagedTask>();
            // The timer fires once; OnTimerExpiry re-arms it only after each cleanup finishes, so
            // timer-driven cleanups do not overlap.
            _timer = new Timer(OnTimerExpiry, null, _cleanupInterval, Timeout.Infinite);

            _isClosed = false;
        }

        public void Add(IManagedTask task)
        {
            lock (_lock) {
                if (_isClosed) {
                    throw new InvalidOperationException("The TaskManager has been closed");
                }

                _tasks.Add(task);

                if (_cleanupInterval == 0 && _tasks.Count > _sizeThreshold) {
                    Cleanup();
                }
            }
        }

        public void Cleanup()
        {
            lock (_lock) {
                // Ended tasks are gathered first and removed afterwards, because removing from the
                // list while enumerating it would throw.
                var tasksToClean = new List<IManagedTask>();

                foreach (var task in _tasks) {
                    if (task.IsEnded) {
                        tasksToClean.Add(task);
                    }
                }

                foreach (var task in tasksToClean) {
                    _tasks.Remove(task);
                }
            }
        }

        public void WaitForAllTasks()
        {
            // Tasks are copied under the lock and waited on outside it, so adds and cleanups are
            // not blocked during the wait; tasks added after the copy are not waited for.
            var copyOfTasks = new List<IManagedTask>();

            lock (_lock) {
                foreach (var task in _tasks) {
                    copyOfTasks.Add(task);
                }
            }

            foreach (var task in copyOfTasks) {
                task.IsEndedWait();
            }

            Cleanup();
        }

        public void CancelAllTasks()
        {
            lock (_lock) {
                foreach (var task in _tasks) {
                    task.Cancel();
                }
            }
        }

        public void Close()
        {
            lock (_lock) {
                _isClosed = true;
            }
            WaitForAllTasks();
        }

        protected void OnTimerExpiry(object state)
        {
            Cleanup();
            _timer.Change(_cleanupInterval, Timeout.Infinite);
        }
    }
}
