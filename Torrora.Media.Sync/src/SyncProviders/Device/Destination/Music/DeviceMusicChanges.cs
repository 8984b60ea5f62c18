using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination.Music
{
    public class DevicePlaylistInfo
    {
        private readonly IList<DevicePlaylistChange> _changes = new List<DevicePlaylistChange>();
        private string _originalName = string.Empty;

        #region properties
        public IList<DevicePlaylistChange> Changes
        {
            get { return _changes; }
        }

        public long Id { get; set; }

        public string NewName { get; set; }

        public string OriginalName
        {
            get { return _originalName; }
            set 
            {
                // Only the first non-empty value sticks. Later sets are ignored, so the name from
                // before any rename is kept.
                if (string.IsNullOrEmpty(_originalName))
                {
                    _originalName = value;
                }
            }
        }

        public bool RetainDeleteChange { get; set; }
        #endregion

    }

    public class DeviceTrackInfo
    {
        private bool _retainChanges;
        private int _originalCount;

        public long Id { get; set; }

        /// <summary>
        /// Indicates if OriginalPlayCount has ever been set
        /// </summary>
        public bool OriginalCountSet { get; private set; }

        /// <summary>
        /// Getter/setter for the original play count.  What count the track was before syncing.
        /// Also sets OriginalCountSet.
        /// </summary>
        public int OriginalPlayCount 
        {
            get { return _originalCount; }
            // Setting any value, including zero, marks the count as set. This lets a real zero be
            // told apart from never assigned.
            set 
            {
                _originalCount = value;
                OriginalCountSet = true;
            }
        }

        /// <summary>
        /// Getter/setter for the new play count.  What count the track is after syncing.
        /// </summary>
        public int NewPlayCount { get; set; }

        public string Title { get; set; }

        public bool RetainChanges
        {
            get { return _retainChanges; }
            set { _retainChanges = value; }
        }
    }
}
