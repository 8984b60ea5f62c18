using System.Collections.Generic;
using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary> Represents the top-level interface to an abstraction of a music library. This abstraction provides read-only functionality for maximum compatibility. </summary>
    public interface IReadOnlyLibrarySimple
    {
        /// <summary>Returns the unique identifier for the library. There can be multiple ways to identify a library, so this property identifies it as the expected type.</summary>
        /// <returns>Returns the library identifer object.</returns>
        IntegerLibraryId Id { get; }

        /// <summary>Returns the collection of playlists that were setup in the library.</summary>
        /// <returns>Returns the collection of playlists.</returns>
        IEnumerable<IMusicPlaylist> Playlists { get; }

        /// <summary>Returns the collection of tracks that exist in the library. This is the master song list.</summary>
        /// <returns>Returns the collection of songs.</returns>
        IEnumerable<IMusicTrack> Tracks { get; }

        /// <summary>Whether this library is cached in memory. Some libraries, like iTunes, are not cached in memory, since creating an in-memory collection of its contents would be too expensive. This field is used to notify the user of such behavior.</summary>
        /// <returns>Whether the library is cached.</returns>
        bool IsCached { get; }
    }
}
