/*
 * Carries a media item and a device pin string, both set once in the constructor and read-only to
 * callers.
 */
using System;

namespace Torrora.Media.Sync.Listener {
    public sealed class MediaItemSentEventArgs : EventArgs {
        public MediaItemSentEventArgs(IMediaItem mediaItem, string devicePin) {
            MediaItem = mediaItem;
            DevicePin = devicePin;
        }

        public IMediaItem MediaItem { get; private set; }
        public string DevicePin { get; private set; }
    }
}
