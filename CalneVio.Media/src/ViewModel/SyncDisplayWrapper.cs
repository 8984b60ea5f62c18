/*
 * Plain data row for the sync list, holding desktop and device item names, item type, media source
 * and the relationship it shows.
 */
namespace CalneVio.Media.ViewModel
{
    using Torrora.Media.Sync.SyncEngine;

    public class SyncDisplayWrapper
    {
        public string DesktopSideItem { get; set; }

        public string DeviceSideItem { get; set; }

        public string ItemType { get; set; }

        public Torrora.Media.MediaSource MediaSource { get; set; }

        public ISyncRelationship SyncRelationship { get; set; }
    }
}
