/*
 * Maps a MediaSource to the SyncMediaPair it syncs through, as an extension method. Active music
 * and active playlist sources are resolved through the desktop node's current ActiveMusicSource,
 * and only its iTunes or WMP core values map to a pair. Any other value, including an active
 * source resolving elsewhere, reaches the final throw as ArgumentOutOfRangeException.
 */
using System;

using Torrora.Media.Sync;
using Torrora.Media.Sync.SyncNodes;

namespace Torrora.Media.Sync.SyncEngine
{
    internal static class SyncMediaPairHelper
    {
        public static SyncMediaPair ToSyncMediaPair(this MediaSource mediaSource, IDesktopNode desktopNode)
        {
            switch (mediaSource)
            {
                case MediaSource.ITunesCore:
                    return SyncMediaPair.iTunes;
                case MediaSource.WMPCore:
                    return SyncMediaPair.WMP;
                case MediaSource.ITunesMusic:
                case MediaSource.WMPPictures:
                    return SyncMediaPair.Pictures;
                case MediaSource.ActiveMusic:
                case MediaSource.ActivePlaylist:
                    mediaSource = desktopNode.ActiveMusicSource;
                    switch (mediaSource)
                    {
                        case MediaSource.ITunesCore:
                            return SyncMediaPair.iTunes;
                        case MediaSource.WMPCore:
                            return SyncMediaPair.WMP;
                    }
                    // Leaving the switch here means the active source was neither core library, so
                    // the method throws below.
                    break;
                case MediaSource.ITunesVideos:
                case MediaSource.WMPVideos:
                    return SyncMediaPair.Videos;
                case MediaSource.ITunesDocuments:
                case MediaSource.WMPDocuments:
                    return SyncMediaPair.Documents;
            }
            throw new ArgumentOutOfRangeException("mediaSource");
        }
    }
}
