using System;
using System.Threading;

namespace Torrora.Common.Utilities.Tasks
{
    /// <summary>
    /// Waits on the calling thread (the media transport's retries and blocked-copy pauses).
    /// </summary>
    public static class TaskThread
    {
        /// <summary>
        /// Waits for the time to pass; true when it did, false when the token was cancelled first.
        /// </summary>
        public static bool Pause(TimeSpan time, CancellationToken cancelToken)
        {
            return !cancelToken.WaitHandle.WaitOne(time);
        }
    }
}
