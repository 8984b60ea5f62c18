/*
 * Coalesces bursts of Windows Media Player change notifications into one DataSourceChanged event.
 * WMPChangeEventReceived counts notifications while the watcher is started and has a subscriber,
 * and the first one starts a 2.5-second System.Timers.Timer. Each tick compares the count with the
 * value seen at the previous tick. Once a tick sees no growth, it stops the timer, zeroes both
 * counters and raises the event. Start and Stop only toggle whether notifications are counted, and
 * Stop also abandons a burst in progress. Counter and timer changes in the public and tick methods
 * happen under _lockObject, because ticks arrive on thread-pool threads.
 */
using System;
using System.Timers;
using Torrora.Common.Utilities;

namespace Torrora.Media.Source.WindowsMedia
{
    internal class WMPDataSourceWatcher : DisposableBase, IDataSourceChangeWatcher
    {
        private bool _watcherStarted;
        private Timer _pollForWMPEventsTimer;
        /// <summary>
        /// Notifications counted since the last reset. Zero means no burst is in progress, which is
        /// why the next notification starts the timer.
        /// </summary>
        private int _numberOfEventsReceived;
        /// <summary>
        /// Count seen at the previous tick. Example: one notification at time 0 gives count 1, and
        /// the tick at 2.5 s sees 1 &gt; 0 and stores 1. The tick at 5 s sees no growth and fires,
        /// so a lone notification is reported two intervals later.
        /// </summary>
        private int _lastNumberOfEventsReceived;
        private readonly object _lockObject = new object();

        public WMPDataSourceWatcher()
        {
            // Initially set the time to be large enough so that we know if they are still processing
            // when the timer elapses.
            _pollForWMPEventsTimer = new Timer();
            _pollForWMPEventsTimer.Elapsed += ProcessWMPEvents;
            _pollForWMPEventsTimer.Interval = 2500d;
            _watcherStarted = false;

            ResetWMPEventMonitoringState();
        }

        #region Interface

        public event EventHandler DataSourceChanged;

        /// <summary>
        /// Starts watching for WMP data source Change event.
        /// </summary>
        public void Start()
        {
            Validate.NotDisposed(this);

            // Thread Safety: Lock
            lock (_lockObject)
            {
                // Only enables counting; the timer itself waits for the first notification.
                _watcherStarted = true;
            }
        }

        /// <summary>
        /// Stops watching for WMP data source Change event.
        /// </summary>
        public void Stop()
        {
            lock (_lockObject)
            {
                _watcherStarted = false;

                // After Dispose the timer is null, so stopping or resetting it then would fail; in
                // that case only the flag is cleared.
                if (!IsDisposed)
                {
                    _pollForWMPEventsTimer.Stop();
                    ResetWMPEventMonitoringState();
                }
            }
        }
        #endregion Interface

        #region Events

        internal void ProcessWMPEvents(object source, ElapsedEventArgs e)
        {
            bool tmpDirty = false;

            // Thread Safety: Lock
            lock (_lockObject)
            {
                if (IsDisposed)
                {
                    return;
                }

                // A zero count means the counters were reset after this tick was queued, by Stop
                // or by an earlier firing, so there is nothing to report.
                if (_numberOfEventsReceived == 0)
                {
                    return;
                }
                if (_numberOfEventsReceived > _lastNumberOfEventsReceived)
                {
                    // We are still processing events, so keep checking
                    _lastNumberOfEventsReceived = _numberOfEventsReceived;
                }
                else
                {
                    // We're done processing events, check to see if we need to fire an event
                    _pollForWMPEventsTimer.Stop();
                    ResetWMPEventMonitoringState();
                    tmpDirty = true;
                }
            }

            // The delegate is copied and invoked outside the lock, so subscriber code does not run
            // while _lockObject is held, and an unsubscribe after this line cannot null it
            // mid-call.
            EventHandler tmpDataSourceChanged = DataSourceChanged;

            // The started flag is read again here, so a Stop that completes after the lock is
            // released still suppresses this firing.
            if (tmpDirty &&
                tmpDataSourceChanged != null &&
                MonitoringEvents)
            {
                tmpDataSourceChanged(source, e);
            }
        }

        private void ResetWMPEventMonitoringState()
        {
            Validate.NotDisposed(this);
            _numberOfEventsReceived = 0;
            _lastNumberOfEventsReceived = 0;
        }

        public void WMPChangeEventReceived()
        {
            // Thread Safety: Lock
            lock (_lockObject)
            {
                // Notifications that arrive before Start, after Stop or with no subscriber are
                // dropped rather than counted, so they never cause a later firing.
                if (!IsDisposed &&
                    DataSourceChanged != null &&
                    MonitoringEvents)
                {
                    if (_numberOfEventsReceived == 0)
                    {
                        _pollForWMPEventsTimer.Start();
                    }

                    _numberOfEventsReceived++;
                }
            }
        }

        #endregion Events

        #region Outside API

        internal bool MonitoringEvents
        {
            get { return _watcherStarted; }
        }

        #endregion Outside API

        #region DisposableBase Implementation

        /// <summary>
        /// Clearing the flag first makes a tick already running see monitoring off. The Elapsed
        /// handler is removed before the timer is disposed, and a second call finds the timer null
        /// and skips that step.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _watcherStarted = false;

                // Dispose Managed Code
                // Thread Safety: Lock
                lock (_lockObject)
                {
                    if (_pollForWMPEventsTimer != null)
                    {
                        _pollForWMPEventsTimer.Elapsed -= ProcessWMPEvents;
                        _pollForWMPEventsTimer.Stop();
                        _pollForWMPEventsTimer.Dispose();
                        _pollForWMPEventsTimer = null;
                    }
                }
            }

            // Release UnManaged Code - call AFTER Managed
            base.Dispose(disposing);
        }

        #endregion DisposableBase Implementation
    }
}
