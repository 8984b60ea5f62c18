/*
 * Fixes a deadline at construction, timeout milliseconds after the local clock's current time, and
 * reports how much time remains or whether the deadline has passed.
 */
using System;

namespace Torrora.Common.Utilities
{
    public class TimeoutKeeper
    {
        private int m_timeout;
        private DateTime m_timeStart;
        private DateTime m_timeEnd;

        public TimeoutKeeper(Int32 timeout)
        {
            m_timeout = timeout;
            m_timeStart = DateTime.Now;
            m_timeEnd = m_timeStart.AddMilliseconds(timeout);
        }

        public Int32 TimeRemaining()
        {
            // The result goes negative once the deadline passes, e.g. -250 when 250 ms late.
            return (Int32)((m_timeEnd.Ticks - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond);
        }

        public Boolean Elapsed()
        {
            return (m_timeEnd.CompareTo(DateTime.Now) <= 0);
        }
    }
}
