using System.Collections.Generic;

using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary>An abstraction of a music playlist.</summary>
    public interface IMusicPlaylist : IMediaItemList<IMusicTrack>, IFileMediaItem, IMatchableMediaItem
    {
        /// <summary>
        /// This is the playlist's typed ID, which IMusicLibrary can resolve back to the playlist.
        /// </summary>
        IntegerPlaylistId Id { get; }
        /// <summary>
        /// The playlist's tracks referenced by ID, which the library resolves into tracks.
        /// </summary>
        IList<IntegerTrackId> TrackIds { get; }

        /// <summary>True if and only if this playlist is editable.</summary>
        bool IsEditable { get; }

        /// <summary>
        /// This is the only member here with a setter.
        /// </summary>
        string Name { get; set; }

        IList<IMusicTrack> Tracks { get; }
    }
}
