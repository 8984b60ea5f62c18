/*
 * Event data for interruptions to file-system access, pairing one of four interruption states with
 * an optional exception.
 */
using System;

namespace Torrora.Common.Filesystem
{
    public class InterruptibleFileSystemEventData : EventArgs
    {
        public enum InterrputEvent
        {
            AccessInterrputed,
            AccessReturned,
            AccessReturnFailed,
            AccessInvalidated
        }

        public InterruptibleFileSystemEventData(InterrputEvent evt)
        {
            Event = evt;
        }

        public InterruptibleFileSystemEventData(InterrputEvent evt, Exception error)
        {
            Event = evt;
            Error = error;
        }

        public InterrputEvent Event { get; private set; }

        /// <summary>
        /// Null when the single-argument constructor is used.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
