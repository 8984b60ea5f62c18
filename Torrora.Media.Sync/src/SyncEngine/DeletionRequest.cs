/*
 * Exposes the media ID through IMediaItem.Id and derives Name from the location's leaf name.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Common;

namespace Torrora.Media.Sync.SyncEngine
{
    // Data object for storing file deletion requests.
    public class DeletionRequest : IMediaItem
    {
        /// <summary>
        /// Not set by the constructor, which stores the ID only in Id; this field and DevicePath
        /// must be assigned directly.
        /// </summary>
        public IntegerMediaId MediaId;
        public IFilePath DevicePath;

        public IMediaRef Id { get; set; }

        public ILocation Location { get; private set; }

        public DeletionRequest(IntegerMediaId mediaId, ILocation location)
        {
            Id = mediaId;
            Location = location;
        }

        public string Name { get { return Location.LeafName; } }
    }
}
