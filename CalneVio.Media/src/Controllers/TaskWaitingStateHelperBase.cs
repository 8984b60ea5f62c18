/*
 * Tracks whether a background task is running and decides when a view should show a waiting state
 * and when it may return to normal. TaskStarted arms a countdown. If the task is still running
 * when the countdown elapses, EnableWaitingState is raised and its start time is recorded.
 * TaskComplete clears the running flag. If the waiting state was shown, it sleeps until the
 * minimum wait time has passed, then raises EnableNormalState unless BlockNormalState is set. If
 * the waiting state was never shown, it stops the countdown, so short tasks never show it. All
 * state changes happen under _taskRunningLock. Subclasses wire service events through
 * SubscribeToEvents and UnsubscribeFromEvents.
 */
using System;
using System.Threading;
using System.Timers;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using Torrora.Media.Sync;
using Timer = System.Timers.Timer;

namespace CalneVio.Media.Controllers
{
    public abstract class TaskWaitingStateHelperBase
    {
        #region Public Events

        public event EventHandler EnableWaitingState;
        public event EventHandler EnableNormalState;

        #endregion

        #region Private Fields

        /// <summary>
        /// Subclass handlers take this lock and then call base methods that lock it again. This
        /// works because Monitor locks are reentrant.
        /// </summary>
        protected readonly object _taskRunningLock = new object();
        protected ISyncService _service;
        private Timer _enableViewWaitStateCountdown;

        #endregion

        #region Constructors

        protected TaskWaitingStateHelperBase(ISyncService service)
        {
            _service = service;
        }

        #endregion

        #region Public Methods

        public void TaskStarted(object o, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                // A second start while a task is running is ignored, and the countdown is not
                // restarted.
                if (TaskRunning)
                    return;

                TaskRunning = true;
                // DateTime.MinValue means the waiting state has not been shown for this task, and
                // TaskComplete relies on that marker.
                WaitStateStartTime = DateTime.MinValue;

                // System.Timers.Timer takes milliseconds, so the minimum wait is given in
                // milliseconds here.
                _enableViewWaitStateCountdown = new Timer
                {
                    Interval = Constants.ViewDeviceConnectionWaitTime.MinWaitTime.TotalMilliseconds
                };
                // Elapsed runs on a thread-pool thread, so the handler takes the lock before
                // touching shared state.
                _enableViewWaitStateCountdown.Elapsed += OnEnableViewWaitStateCountdownElapsed;
                _enableViewWaitStateCountdown.Start();
            }
        }

        protected void OnEnableViewWaitStateCountdownElapsed(object o, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                // If TaskComplete ran before the countdown fired, TaskRunning is false and no
                // waiting state is raised.
                if (TaskRunning)
                {
                    // Each call while running resets the start time. So the minimum display time
                    // counts from the latest waiting-state raise.
                    WaitStateStartTime = DateTime.Now;
                    Eventer.Raise(this, EnableWaitingState);
                }

                // The null check is needed because subclasses call this handler directly, possibly
                // before TaskStarted has created a timer. Stopping here keeps the timer from
                // firing more than once.
                if (_enableViewWaitStateCountdown != null)
                {
                    _enableViewWaitStateCountdown.Stop();
                }
            }
        }

        public void TaskComplete(object o, EventArgs e)
        {
            lock (_taskRunningLock)
            {
                TaskRunning = false;

                // If the minimum were 1 second and the waiting state was raised 300 ms ago, the
                // thread sleeps 700 ms. The sleep holds the lock, so other handlers wait for it.
                if (WaitStateStartTime != DateTime.MinValue)
                {
                    var timeWaited = DateTime.Now - WaitStateStartTime;
                    if (timeWaited < Constants.ViewDeviceConnectionWaitTime.MinWaitTime)
                    {
                        Thread.Sleep(Constants.ViewDeviceConnectionWaitTime.MinWaitTime - timeWaited);
                    }

                    if (!BlockNormalState)
                    {
                        Eventer.Raise(this, EnableNormalState);
                    }
                }
                else if (_enableViewWaitStateCountdown != null)
                {
                    _enableViewWaitStateCountdown.Stop();
                }
            }
        }

        protected abstract void SubscribeToEvents();

        protected abstract void UnsubscribeFromEvents();

        /// <summary>
        /// With isDisposing false this does nothing. Otherwise it detaches the service events and
        /// stops any countdown.
        /// </summary>
        protected void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                UnsubscribeFromEvents();
                if (_enableViewWaitStateCountdown != null)
                {
                    _enableViewWaitStateCountdown.Stop();
                }
            }
        }

        #endregion

        #region Private Properties

        private DateTime WaitStateStartTime { get; set; }

        protected bool TaskRunning { get; set; }

        protected bool BlockNormalState { get; set; }

        #endregion
    }
}
