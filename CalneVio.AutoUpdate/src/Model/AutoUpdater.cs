/*
 * Raises IntervalReached once every configured number of hours and persists the time of the last
 * check in the current user's registry, so the schedule carries across restarts. Setting Enabled
 * to true reads that stored time and either raises the event at once or arms the timer for the
 * remaining part of the interval. Each firing goes through UpdateLastCheckedTime, which stores the
 * new time and restarts the timer with a full interval. Disabling only stops the timer.
 */
using System;
using System.Timers;
using Microsoft.Win32;

namespace CalneVio.AutoUpdate.Model
{
    /// <summary>
    /// 
    /// <see cref="AutoUpdater"/> class provides the functionality to check product updates on 
    /// specified time interval. The <see cref="AutoUpdater"/> class supports enabling/disabling
    /// the auto update functionality along with firing an event when a designated time interval arrives.
    /// Caller is responsible for performing the update availability check when an event arrives.
    /// 
    /// </summary>
    public class AutoUpdater
    {
        /// <summary>
        /// The registry value holds the last check time as text from DateTime.Now.ToString(),
        /// parsed back by Enable.
        /// </summary>
        private const string LastTimeCheckedRegValue = "LastTimeChecked";
        private const string ApplicationRegistrySubPath = "Software\\Northwind Devices\\DesktopAutoUpdate";
        /// <summary>
        /// The numeric value of the interval is read as a count of hours.
        /// </summary>
        private UpdateCheckingInterval _interval ;
        private Timer _timer;
        private bool _enabled;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                // Assigning the current value does nothing, so Enable's registry check is not
                // repeated.
                if (value == _enabled) { return; }

                _enabled = value;
                if (_enabled)
                {
                    Enable();
                }
                else
                {
                    Disable();
                }
            }
        }

        public AutoUpdater(UpdateCheckingInterval interval)
        {
            _interval = interval;

            _timer = new Timer();
            _timer.Elapsed += OnTimerElapsed;

            _enabled = false;
        }

        public void UpdateLastCheckedTime()
        {
            var rk = Registry.CurrentUser;
            try
            {
                rk = rk.CreateSubKey(ApplicationRegistrySubPath);
                rk.SetValue(LastTimeCheckedRegValue, DateTime.Now.ToString());
            }
            catch (Exception)
            {
            }

            _timer.Stop();
            _timer.Interval = IntervalTimeInMilliseconds();
            _timer.Start();
        }

        public event EventHandler IntervalReached;

        private void Enable()
        {
            var rk = Registry.CurrentUser;
            try
            {
                rk = rk.CreateSubKey(ApplicationRegistrySubPath);
                
                var lastCheckedStr = Convert.ToString(rk.GetValue(LastTimeCheckedRegValue));
                DateTime lastCheckedTime;
                if (DateTime.TryParse(lastCheckedStr, out lastCheckedTime))
                {
                    var timeSpan = DateTime.Now.Subtract(lastCheckedTime);
                    // With a 24-hour interval and a check 30 hours ago, the event fires now. A
                    // check 10 hours ago instead arms the timer for the remaining 14 hours.
                    if (timeSpan.TotalHours >= (int)_interval)
                    {
                        UpdateLastCheckedTime();

                        if (IntervalReached != null)
                        {
                            IntervalReached(this, new EventArgs());
                        }
                    }
                    else
                    {
                        _timer.Interval = IntervalTimeInMilliseconds() - timeSpan.TotalMilliseconds;
                    }
                }
                else
                {
                    // A missing or unparseable stored time waits a full interval without raising
                    // the event.
                    _timer.Interval = IntervalTimeInMilliseconds();
                }

                _timer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void Disable()
        {
            _timer.Stop();
        }

        /// <summary>
        /// No SynchronizingObject is set, so this handler and IntervalReached subscribers run on a
        /// thread-pool thread.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            UpdateLastCheckedTime();
            
            if (IntervalReached != null)
            {
                IntervalReached(this, new EventArgs());
            }
        }

        private double IntervalTimeInMilliseconds()
        {
            // For example, 24 hours gives 86,400,000 ms.
            return new TimeSpan((int)_interval, 0,0).TotalMilliseconds;
        }
    }
}
