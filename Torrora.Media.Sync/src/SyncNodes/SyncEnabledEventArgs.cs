/*
 * Event arguments telling listeners whether sync is now on or off for one media source; both
 * values are set only in the internal constructor.
 */
using System;

namespace Torrora.Media.Sync.SyncNodes
{
    public class SyncEnabledEventArgs : EventArgs
    {
        public MediaSource MediaSource { get; private set; }
        public bool IsEnabled { get; private set; }

        internal SyncEnabledEventArgs(MediaSource mediaSource, bool isEnabled) : base()
        {
            MediaSource = mediaSource;
            IsEnabled = isEnabled;
        }
    }
}
