using System;

namespace Torrora.Media.Sync
{
    /// <summary>A "sync all" run started; MaxProgressValue is the progress bar's full value for the whole run.</summary>
    public class MultiSyncStartedEventArgs : EventArgs
    {
        public MultiSyncStartedEventArgs(int maxProgressValue)
        {
            MaxProgressValue = maxProgressValue;
        }

        public int MaxProgressValue { get; private set; }
    }
}
