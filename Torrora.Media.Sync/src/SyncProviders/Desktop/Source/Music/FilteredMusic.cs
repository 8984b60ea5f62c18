/*
 * Picks music playlists and track lists out of a library, skipping any list that is an all-items
 * provider, and judges whether each list can go to a device with the given capabilities.
 * GetAllLists walks the filtered lists, sets each one's IsSupported result and returns them in a
 * new list. HasPlaylists only asks whether at least one such playlist or one special list exists.
 * A list counts as supported when at least one of its file types is supported and at least one
 * track has a supported encoding and is not marked as DRM-protected.
 */
using System.Collections.Generic;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source.Music
{
    internal static class FilteredMusic
    {
        internal delegate bool TrackListFilter(IMediaItemList<IMusicTrack> list);

        internal delegate bool PlaylistFilter(DeviceCapability capability, IMusicPlaylist playlist);

        internal delegate bool TrackFilter(DeviceCapability capability, IMusicTrack track);

        /// <summary>
        /// Returns an empty list when library is null. Otherwise the lazy sequence is fully
        /// enumerated here, so IsSupported is already set on every list before the caller sees the
        /// result.
        /// </summary>
        internal static IEnumerable<T> GetAllLists<T>(IMusicLibrary library, DeviceCapability capability) where T : IMediaItemList<IMusicTrack>
        {
            IList<T> list = new List<T>();
            if (library != null)
            {
                TrackListFilter filter = AllLists;
                foreach (T trackList in GetFilteredLists<T>(filter, library))
                {
                    trackList.IsSupported = IsListSupported(capability, trackList);
                    list.Add(trackList);
                }
            }
            return list;
        }

        internal static bool HasPlaylists(IMusicLibrary library, DeviceCapability capability, IDictionary<IMediaRef, IMusicPlaylist> specialLists)
        {
            if (library == null)
            {
                return false;
            }
            PlaylistFilter filter = AllPlaylists;
            // Only the first match is pulled from the lazy sequence, so the playlists are walked
            // only until one qualifies.
            if (GetFilteredPlaylists(filter, library, capability).GetEnumerator().MoveNext())
            {
                return true;
            }
            // Reached only when the library has no qualifying playlist; special lists alone are
            // enough to report that playlists exist.
            if (specialLists.Count > 0)
            {
                return true;
            }
            return false;
        }

        private static bool AllPlaylists(DeviceCapability capability, IMusicPlaylist playlist)
        {
            // Only MusicPlaylist instances can pass; any other IMusicPlaylist implementation is
            // rejected whatever its flag says.
            if ((playlist != null) && (playlist is MusicPlaylist))
            {
                MusicPlaylist list = playlist as MusicPlaylist;
                if (!list.IsAllItemsProvider)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool AllLists(IMediaItemList<IMusicTrack> list)
        {
            if ((list != null) && !list.IsAllItemsProvider)
            {
                return true;
            }
            return false;
        }

        internal static bool IsListSupported<T>(DeviceCapability capability, T list) where T : IMediaItemList<IMusicTrack>
        {
            // Both checks are "any" tests, not "all" tests: one supported file type plus one
            // supported, unprotected track is enough, and an empty type list or track list fails.
            return (AreFileTypesSupported(capability, list.FileTypes) && AreFileEncodingsSupported(capability, list.Items));
        }

        private static IEnumerable<MusicPlaylist> GetFilteredPlaylists(PlaylistFilter filter, IMusicLibrary library, DeviceCapability capability)
        {
            foreach (MusicPlaylist playlist in library.Playlists)
            {
                if (filter(capability, playlist))
                {
                    yield return playlist;
                }
            }
        }

        private static IEnumerable<T> GetFilteredLists<T>(TrackListFilter filter, IMusicLibrary library) where T : IMediaItemList<IMusicTrack>
        {
            foreach (T list in library.GetTrackLists<T>())
            {
                if (filter(list))
                {
                    yield return list;
                }
            }
        }

        private static IEnumerable<IMusicTrack> GetFilteredTracks(TrackFilter filter, IMediaItemList<IMusicTrack> list, DeviceCapability capability)
        {
            foreach (IMusicTrack track in list.Items)
            {
                if (filter(capability, track))
                {
                    yield return track;
                }
            }
        }

        private static bool AreFileTypesSupported(DeviceCapability capability, IEnumerable<string> fileTypes)
        {
            foreach (string str in fileTypes)
            {
                if (capability.IsSupportedMusicExtension(str) == MediaItemStatusDestination.Supported)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool AreFileEncodingsSupported(DeviceCapability capability, IEnumerable<IMusicTrack> tracks)
        {
            foreach (IMusicTrack track in tracks)
            {
                if (capability.IsSupportedTrackEncoding(track.Encoding) == MediaItemStatusDestination.Supported)
                {
                    bool? hasDRM = track.HasDRM;
                    // True when HasDRM is false or null, because GetValueOrDefault gives false for
                    // null; only an explicit true makes the loop skip the track.
                    if (!(hasDRM.GetValueOrDefault()) || !(hasDRM.HasValue))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
