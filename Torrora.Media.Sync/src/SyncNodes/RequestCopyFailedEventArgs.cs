/*
 * Event arguments reporting a failed copy request, with its media source and a
 * RequestCopyNotification reason, both set only by the internal constructor.
 */
using System;

namespace Torrora.Media.Sync.SyncNodes
{
    public class RequestCopyFailedEventArgs : EventArgs
    {
        public MediaSource MediaSource { get; private set; }
        public RequestCopyNotification Reason { get; private set; }

        internal RequestCopyFailedEventArgs(MediaSource source, RequestCopyNotification reason) : base()
        {
            MediaSource = source;
            Reason = reason;
        }
    }
}
