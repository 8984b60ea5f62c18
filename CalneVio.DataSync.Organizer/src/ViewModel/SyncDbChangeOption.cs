/*
 * Immutable option pairing a display name with a SyncDbChangeInfo.ActionType and an enabled flag,
 * all set once through the internal constructor.
 */
using System;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    public class SyncDbChangeOption
    {
        public string DisplayName { get; private set; }
        public SyncDbChangeInfo.ActionType Action { get; private set; }
        public bool IsEnabled { get; private set; }

        internal SyncDbChangeOption(string displayName, SyncDbChangeInfo.ActionType action, bool isEnabled)
        {
            DisplayName = displayName;
            Action = action;
            IsEnabled = isEnabled;
        }
    }
}
