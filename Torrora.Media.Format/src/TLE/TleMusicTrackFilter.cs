/*
 * Decides which library tracks to include: non-video tracks always pass, and video tracks are
 * dropped only when the inclusion flag is PlaylistVideosOnly and the track sits in no editable
 * playlist. The set of such tracks is built once in the constructor, so later playlist edits are
 * not seen.
 */
using System.Collections.Generic;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Music;

namespace Torrora.Media.Format.TLE
{
    public class TleMusicTrackFilter
    {
        private readonly TleVideoInclusion _inclusionFlag;
        /// <summary>
        /// Used as a set keyed by track ID; the stored value is always true, and a track found in
        /// several playlists appears once.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, bool> _editablePlaylistTracks = new Dictionary<IntegerTrackId, bool>();

        public TleMusicTrackFilter(
            IMusicLibrary library,
            TleVideoInclusion inclusionFlag)
        {
            _inclusionFlag = inclusionFlag;
            GeneratePlaylistTrackList(library);
        }

        public static bool IsVideoTrack(IMusicTrack track)
        {
            return ConstantFileExtensions.SupportedVideoExtensions.Contains(track.Location.FileExtension);
        }

        private void GeneratePlaylistTrackList(IMusicLibrary library)
        {
            _editablePlaylistTracks.Clear();
            foreach (var playlist in library.Playlists)
            {
                if (playlist.IsEditable)
                {
                    foreach (var playlistTrack in playlist.TrackIds)
                    {
                        _editablePlaylistTracks[playlistTrack] = true;
                    } 
                }
            }
        }

        public bool ShouldIncludeTrack(IMusicTrack track)
        {
            if (IsVideoTrack(track) 
                && _inclusionFlag == TleVideoInclusion.PlaylistVideosOnly
                && !_editablePlaylistTracks.ContainsKey(track.Id))
            {
                return false;
            }

            return true;
        }
    }
}
