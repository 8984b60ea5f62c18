/*
 * Measures elapsed milliseconds from the system tick counter with its sign bit masked off. Start
 * and Stop each record the counter. While running, elapsed time is measured against the live
 * counter, and after Stop against the recorded end value.
 */
using System;

namespace Torrora.Common.Utilities
{
    public class TickCountStopWatch
    {
        private int _tickcountStart;
        private int _tickcountEnd;
        private bool _isRunning;

        public TickCountStopWatch()
        {
            _tickcountStart = 0;
            _isRunning = false;
        }

        public void Start()
        {
            _isRunning = true;
            _tickcountStart = TickCount;
        }

        public void Stop()
        {
            _isRunning = false;
            _tickcountEnd = TickCount;
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public double ElapsedMilliseconds
        {
            get
            {
                return Elapsed.TotalMilliseconds;
            }
        }

        public int ElapsedTicks
        {
            get
            {
                int currentTicks = 0;
                if (IsRunning)
                {
                    currentTicks = TickCount;
                }
                else
                {
                    currentTicks = _tickcountEnd;
                }

                int elapsed = 0;
                if (currentTicks < _tickcountStart)
                {
                    // The masked counter runs from 0 to int.MaxValue, about 24.8 days, and an end
                    // value below the start is treated as one wrap. For example, a start of
                    // int.MaxValue - 10 and a current value of 5 give 15.
                    elapsed = int.MaxValue - _tickcountStart + currentTicks;
                }
                else
                {
                    elapsed = currentTicks - _tickcountStart;
                }

                return elapsed;
            }
        }

        public TimeSpan Elapsed
        {
            // ElapsedTicks holds milliseconds, not TimeSpan ticks, so it goes in as the
            // milliseconds argument.
            get { return new TimeSpan(0, 0, 0, 0, ElapsedTicks); }
        }

        //http://stackoverflow.com/questions/3308809/why-environment-tickcount-negative
        //TickCount returns a 32 bit value; as the system is generally not reset it will
        //overflow and become negative, so the sign bit is masked off.
        public static int TickCount
        {
            get { return Environment.TickCount & int.MaxValue; }
        }
    }
}
