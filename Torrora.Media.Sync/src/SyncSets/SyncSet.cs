using Torrora.Common.Utilities;
using Torrora.Media.Sync;
using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncSets
{
    /// <summary>
    /// Holds the selected and unselected items handed in before a sync.
    /// </summary>
    public class SyncSet : DisposableBase, ISyncSetBase
    {
        public IEnumerable<IMediaItem> SelectedMediaItems { get; private set; }

        public IEnumerable<IMediaItem> UnselectedMediaItems { get; private set; }

        /// <summary>
        /// Sets the full set of media items considered to be selected and the full set
        /// considered to be unselected.
        /// </summary>
        /// <param name="selectedMediaItems">Aggregate set of assets considered to be selected; cannot be null.</param>
        /// <param name="unselectedMediaItems">Aggregate set of assets considered to be unselected; cannot be null.</param>
        public void PrepareForSync(IEnumerable<IMediaItem> selectedMediaItems, IEnumerable<IMediaItem> unselectedMediaItems)
        {
            // The sequences are stored as given, without a copy, so later changes to them show
            // through.
            UnselectedMediaItems = unselectedMediaItems;
            SelectedMediaItems= selectedMediaItems;
        }
    }
}
