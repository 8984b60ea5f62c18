/*
 * Counts down a fixed number of blocking ticks. Each Tick call sleeps the calling thread for one
 * tick length and uses up a tick, and the first call after the last tick sets IsExpired without
 * sleeping.
 */
using System.Timers;
using System.Threading;

namespace Torrora.Common.Utilities
{
    public class SimpleTimer
    {
        private int _numberOfTicks;
        private readonly int _tickLengthInMilliSeconds;

        public SimpleTimer(int numberOfTicks) : this(numberOfTicks, 1000)
        { }
        
        public SimpleTimer(int numberOfTicks, ushort tickLengthInMilliSeconds)
        {
            _numberOfTicks = numberOfTicks;
            _tickLengthInMilliSeconds = tickLengthInMilliSeconds;
        }

        public bool IsExpired { get; set; }

        public void Tick()
        {
            if (_numberOfTicks == 0)
            {
                IsExpired = true;
            }
            else
            {
                Thread.Sleep(_tickLengthInMilliSeconds);
                // A negative count is never decremented, so such a timer sleeps on every Tick and
                // never expires. For example, SimpleTimer(2) sleeps twice and expires on the third
                // Tick.
                if(_numberOfTicks > 0)
                {
                    --_numberOfTicks;
                }
            }
        }
    }
}
