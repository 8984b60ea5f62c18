/*
 * Records how a list changed: the items added and removed, plus flags for reordering and for
 * changed items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Media.Music
{
    public class ListDifference
    {
        /// <summary>
        /// Keeps the given sequences by reference, so a lazy sequence is enumerated again on each
        /// HasDifferences read.
        /// </summary>
        public ListDifference(IEnumerable<IMediaItem> addedItems, IEnumerable<IMediaItem> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }
        
        public ListDifference()
        {
            // Empty lists, so HasDifferences depends only on the two flags until they are set.
            AddedItems = new List<IMediaItem>();
            RemovedItems = new List<IMediaItem>();
        }

        public IEnumerable<IMediaItem> AddedItems { get; private set; }
        public IEnumerable<IMediaItem> RemovedItems { get; private set; }

        public bool HasDifferences
        {
            get
            {
                // Any one of the four conditions is enough; Any() stops at the first element of
                // each sequence.
                return AddedItems.Any() || RemovedItems.Any() || HasOrderChanged || HasChangedItems;
            }
        }

        public bool HasOrderChanged { get; set; }
        public bool HasChangedItems { get; set; }
    }
}
