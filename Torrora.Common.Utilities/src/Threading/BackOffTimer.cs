using System;
using System.Threading;

namespace Torrora.Common.Utilities.Threading
{
    /// <summary>
    /// Waits between attempts with a growing pause: each Tick waits twice as long as the one before,
    /// starting at the given delay, and after the given number of ticks the timer has expired.
    /// </summary>
    public sealed class BackOffTimer : IDisposable
    {
        private readonly ManualResetEvent _wait = new ManualResetEvent(false);
        private readonly int _maximumTicks;
        private int _delay;
        private int _ticks;

        public BackOffTimer(int initialDelayMilliseconds, int maximumTicks)
        {
            _delay = initialDelayMilliseconds;
            _maximumTicks = maximumTicks;
        }

        public bool Expired
        {
            get { return _ticks >= _maximumTicks; }
        }

        public void Tick()
        {
            if (Expired)
            {
                return;
            }
            _wait.WaitOne(_delay);
            _delay *= 2;
            _ticks++;
        }

        public void Dispose()
        {
            _wait.Close();
        }
    }
}
