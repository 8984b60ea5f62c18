/*
 * Describes one change to a video list: its type, the list id, and per-item reference-count
 * differences keyed by item id.
 */
using System.Collections.Generic;

namespace Torrora.Media.Source.Videos
{
    public class VideoListStructureChange
    {
        public VideoListChangeType ChangeType;
        public IntegerFsdsListId VideoListId;
        public Dictionary<IntegerFsdsFileItemId, int> VideoRefCountDiff = new Dictionary<IntegerFsdsFileItemId, int>();
    }
}
