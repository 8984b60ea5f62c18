using Microsoft.Practices.Prism;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Device.MediaDatabaseTypes;
using Torrora.Media.Music;
using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;
using Torrora.Media.Videos;

namespace Torrora.Media.Sync.SyncEngine
{
    /// <summary>
    /// Public view over an internal relationship that exposes only its blacklist and tag flags.
    /// </summary>
    public class SyncRelationshipWrapper
    {
        private SyncRelationship _syncRelationship;

        internal SyncRelationshipWrapper(SyncRelationship syncRelationship)
        {
            _syncRelationship = syncRelationship;
        }

        /// <summary>
        /// Gets the underlying sync relationship object.
        /// </summary>
        public ISyncRelationship SyncRelationship
        {
            get { return _syncRelationship; }
        }

        /// <summary>
        /// Indicates whether the relationship has been blacklisted.
        /// </summary>
        public bool IsBlacklisted
        {
            get { return SyncMaskHelper.IsBlacklisted(_syncRelationship); }
        }

        /// <summary>
        /// Indicates whether the relationship has been tagged.
        /// </summary>
        public bool IsTagged
        {
            get { return SyncMaskHelper.IsTagged(_syncRelationship); }
        }

        /// <summary>
        /// Indicates whether the relationship has been blacklisted by the user.
        /// </summary>
        public bool IsUserBlacklisted
        {
            get { return SyncMaskHelper.IsUserBlacklisted(_syncRelationship); }
        }

        /// <summary>
        /// Marks the relationship as user-blacklisted or not.
        /// </summary>
        public void SetUserBlacklisting(bool isUserBlacklisted)
        {
            if (isUserBlacklisted)
            {
                SyncMaskHelper.MarkUserBlacklisted(_syncRelationship);
            }
            else
            {
                // Clearing user blacklisting calls the general UnBlacklist. That may clear a
                // non-user blacklist mark as well, and it may replace the wrapped relationship
                // through ref.
                SyncMaskHelper.UnBlacklist(ref _syncRelationship);
            }
        }
    }
}
