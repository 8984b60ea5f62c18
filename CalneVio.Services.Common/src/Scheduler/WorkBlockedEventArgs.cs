/*
 * Data handed to Blocked subscribers: why the work is blocked, earlier attempts, its cancel token,
 * and the Unblock callback that releases it.
 */
using System;
using System.Threading;

namespace CalneVio.Services.Common.Scheduler
{
    public class WorkBlockedEventArgs : EventArgs
    {
        public object Reason { get; set; }
        public Action<bool, TimeSpan> Unblock { get; set; }
        public int PreviousAttempts { get; set; }
        public CancellationToken CancelToken { get; set; }
    }
}
