/*
 * Polls a file volume every ten seconds for its free byte count, and raises an event when the
 * count moves more than 51200 bytes from the last figure reported. Start seeds the value from a
 * cached read, then starts the timer. Each tick stops the timer and reloads the value. A
 * drive-not-ready failure is retried up to three more times, half a second apart. The timer
 * restarts only if the watcher is still running. The last success time and the failure counts are
 * guarded by the running lock and feed IsPollingDelayed.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Common.Utilities.Log;
using Timer = System.Timers.Timer;

namespace Torrora.Common.Filesystem
{
    public class NetworkDriveSpaceWatcher : DisposableBase
    {
        private const int PollingFailureThreshold = 15;
        private const int MaximumRetryAttempts = 3;
        /// <summary>
        /// Milliseconds between ticks, so 10000 means ten seconds.
        /// </summary>
        private const int PollingPeriod = 10000;

        private readonly IFileVolume _volume;
        private readonly object _freeSpaceLock = new object();
        private readonly object _isRunningLock = new object();

        private long _freeSpace;
        /// <summary>
        /// New readings are compared against this value rather than the previous reading, so slow
        /// drift builds up until it crosses the threshold; it starts at zero.
        /// </summary>
        private long _lastFreeSpaceRaised;
        private bool _isRunning;
        private int _retryAttempts;
        private int _consecutiveFailures;
        private DateTime _lastUpdateTime;
        private readonly Timer _refreshDriveSpaceTimer;

        #region Events

        public event EventHandler Started;
        public event EventHandler<DriveSpaceEventArgs> FreeSpaceUpdated;
        public event EventHandler Stopped;

        #endregion

        public NetworkDriveSpaceWatcher(IFileVolume volume)
        {
            _volume = volume;
            _lastUpdateTime = DateTime.MinValue;
            _refreshDriveSpaceTimer = new Timer(PollingPeriod);
            _refreshDriveSpaceTimer.Elapsed += OnTimerElapsed;
        }

        public void Start()
        {
            lock (_isRunningLock)
            {
                if (_isRunning) return;

                // Writes _freeSpace directly, so no FreeSpaceUpdated is raised for the seed value;
                // a read failure is only logged and Start still proceeds.
                InitializeFreeSpace();
                _refreshDriveSpaceTimer.Start();
                _isRunning = true;
            }
            // Raised after the lock is released, so handlers never run while it is held.
            this.Raise(Started);
        }

        public void Stop()
        {
            lock (_isRunningLock)
            {
                if (!_isRunning) return;
                // A tick already in progress is not cancelled, but it checks _isRunning before
                // restarting the timer.
                _refreshDriveSpaceTimer.Stop();
                _isRunning = false;
            }
            this.Raise(Stopped);
        }

        /// <summary>
        /// Gets the free bytes available on the drive being monitored 
        /// </summary>
        public long FreeSpace
        {
            get
            {
                lock (_freeSpaceLock)
                {
                    return _freeSpace;
                }
            }
            private set
            {
                bool wasUpdated;
                lock (_freeSpaceLock)
                {
                    // For example, with 1,000,000 last raised, a reading of 1,040,000 differs by
                    // 40,000 and is stored silently, while 1,060,000 differs by 60,000 and is
                    // raised.
                    wasUpdated = Math.Abs(_lastFreeSpaceRaised - value) > 51200L;
                    if (wasUpdated) _lastFreeSpaceRaised = value;
                    _freeSpace = value;
                }
                if (wasUpdated)
                {
                    // Reads the property again under the lock, so the argument may already hold a
                    // newer value than the one just set.
                    this.Raise(FreeSpaceUpdated, new DriveSpaceEventArgs(FreeSpace));
                }
            }
        }

        public bool IsPollingDelayed
        {
            get
            {
                bool isDelayed;
                lock (_isRunningLock)
                {
                    // Delayed means running with either no success for over 30 seconds (three
                    // polling periods) or more than 15 consecutive failures.
                    isDelayed = _isRunning && (DateTime.Now - _lastUpdateTime > TimeSpan.FromSeconds(30) || _consecutiveFailures > PollingFailureThreshold);
                }
                return isDelayed;
            }
        }

        private void InitializeFreeSpace()
        {
            try
            {
                _freeSpace = _volume.GetDriveSpace(DriveRefreshPolicy.Cached).FreeBytes;
                ResetCounters();
            }
            catch (Win32Exception)
            {
                LogUtility.Logger.Debug("[NetworkDriveSpaceWatcher] Failed to initialize free space");
            }
            catch (DriveNotReadyException)
            {
                LogUtility.Logger.Debug("[NetworkDriveSpaceWatcher] Failed to initialize free space");
            }
        }

        private void ResetCounters()
        {
            lock (_isRunningLock)
            {
                _lastUpdateTime = DateTime.Now;
                _consecutiveFailures = 0;
                _retryAttempts = 0;
            }
        }

        private void OnTimerElapsed(object sender, EventArgs e)
        {
            // Stopped for the whole tick, so a slow query or the retry sleeps cannot overlap
            // another Elapsed.
            _refreshDriveSpaceTimer.Stop();
            try
            {
                FreeSpace = _volume.GetDriveSpace(DriveRefreshPolicy.Reload).FreeBytes;
                ResetCounters();
            }
            catch (DriveNotReadyException)
            {
                _consecutiveFailures++;
                var message = string.Format("[NetworkDriveSpaceWatcher] DriveNotReadyException, Root: {0}, Free space: {1}, Consecutive failures: {2}", _volume.RootFolder, FreeSpace, _consecutiveFailures);
                LogUtility.Logger.Debug(message);

                // Post-increment lets counts 0, 1 and 2 retry, so four straight failures add four
                // to _consecutiveFailures. The innermost call restarts the timer, and the outer
                // calls return early.
                if (_retryAttempts++ < MaximumRetryAttempts)
                {
                    Thread.Sleep(500);
                    OnTimerElapsed(sender, e);
                    return;
                }
                _retryAttempts = 0;
            }
            catch (Exception ex)
            {
                _consecutiveFailures++;
                LogUtility.Logger.Debug("[NetworkDriveSpaceWatcher] Failed to refresh free space: " + ex.Message);
            }

            lock (_isRunningLock)
            {
                if (_isRunning)
                {
                    _refreshDriveSpaceTimer.Start();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                // Disposed after Stop, so the timer is already halted.
                _refreshDriveSpaceTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
