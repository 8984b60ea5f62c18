using System.Collections.Generic;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncSets {
    /// <summary>
    /// Base interface for SyncSets.
    /// </summary>
    public interface ISyncSetBase {
        /// <summary>
        /// Gets the items to be transferred.
        /// </summary>
        IEnumerable<IMediaItem> SelectedMediaItems {get;}

        /// <summary>
        /// Gets the items not to be transferred.
        /// </summary>
        IEnumerable<IMediaItem> UnselectedMediaItems {get;}
    }
}
