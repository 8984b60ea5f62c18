using System.Timers;
using System.Threading;

using Torrora.Common.Utilities;

using Timer = System.Timers.Timer;

namespace CalneVio.Services.Tasks.Runner
{
    /// <summary>
    /// Throttler that allows the caller to wait (periodically) until events stop coming in.
    /// </summary>
    public class Throttler : DisposableBase, IThrottler
    {
        /// <summary>
        /// Fires once per stabilization period; each tick compares the touch count with the count
        /// at the previous tick.
        /// </summary>
        private readonly Timer _releaseTimer = new Timer();
        private readonly object _touchLock = new object();

        private readonly EventWaitHandle _stabilizationEvent;

        /// <summary>
        /// Zero means no activity is in progress, and the next Touch then starts a new period.
        /// </summary>
        private int _touchesSinceStartOfActivity;

        private int _touchesOverPreviousPeriods;

        /// <summary>
        /// The event is only set when a waiter announced itself here.
        /// </summary>
        private bool _isWaiting;
        private bool _isStopped;
        private bool _isStable = true;

        /// <summary>
        /// Initializes a throttler.
        /// </summary>
        /// <param name="stabilizationPeriod">The duration of the stability period in milliseconds.</param>
        public Throttler(int stabilizationPeriod)
        {
            _releaseTimer = new Timer();
            _releaseTimer.Interval = stabilizationPeriod;
            _releaseTimer.Elapsed += OnReleaseTimerElapsed;

            _stabilizationEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Starts or continues the stabilization period.
        /// </summary>
        public void Touch()
        {
            lock (_touchLock)
            {
                if (_isStopped)
                {
                    return;
                }

                // The first touch after a quiet spell reopens the gate and counts itself as the
                // baseline of 1.
                if (_touchesSinceStartOfActivity == 0)
                {
                    _stabilizationEvent.Reset();
                    _isStable = false;
                    _touchesOverPreviousPeriods = 1;
                    _releaseTimer.Start();
                }

                _touchesSinceStartOfActivity++;
            }
        }

        /// <summary>
        /// Waits until a stabilization event is signaled.
        /// </summary>
        /// <remarks>
        /// 
        /// This setting of the <c>_isWaiting</c> flag is outside of the wait for <c>_stabilizationEvent</c>
        /// because <c>_touchLock</c> ensures that the method does not return without due to a contention
        /// with <c>_stabilizationEvent</c>.
        /// </remarks>
        public void WaitToStabilize()
        {
            // Returns at once after Stop, or when no touch has arrived since the last stable
            // point.
            lock (_touchLock)
            {
                if (_isStopped)
                {
                    return;
                }

                if (_isStable)
                {
                    return;
                }

                // The flag is set under the lock, so a tick that finds stability after this point
                // will set the event.
                _isWaiting = true;
            }

            // Blocks without a timeout until a tick sees no new touches or Stop runs.
            _stabilizationEvent.WaitOne();
        }

        /// <summary>
        /// Stops the stabilization period timer and signals all waiting threads.
        /// </summary>
        private void Stop()
        {
            lock (_touchLock)
            {
                if (_isStopped)
                {
                    return;
                }

                // Once stopped, Touch, WaitToStabilize and the timer callback all return
                // immediately, and this cannot be undone.
                _isStopped = true;
                _releaseTimer.Stop();

                if (_isWaiting)
                {
                    _stabilizationEvent.Set();
                }
            }
        }

        /// <summary>
        /// Responds to the _releaseTimer elapsing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnReleaseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_touchLock)
            {
                if (_isStopped)
                {
                    return;
                }

                // For example, with 5 touches counted against a baseline of 1, the change is 4 and
                // the baseline becomes 5; if the next tick still counts 5, activity is stable.
                var change = _touchesSinceStartOfActivity - _touchesOverPreviousPeriods;

                if (change == 0)
                {
                    _isStable = true;
                    // Resetting to zero makes the next Touch start a new period and reset the
                    // event.
                    _touchesSinceStartOfActivity = 0;
                    _releaseTimer.Stop();

                    if (_isWaiting)
                    {
                        _stabilizationEvent.Set();
                        _isWaiting = false;
                    }

                    return;
                }

                _touchesOverPreviousPeriods += change;
            }
        }

        /// <summary>
        /// Stops the _releaseTimer and signal all waiting threads.
        /// </summary>
        /// <param name="disposing">True if the object is being disposed. False if the object is being finalized.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();

                lock (_touchLock)
                {
                    // Disposed under the lock so no Touch can start it at the same time.
                    _releaseTimer.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
