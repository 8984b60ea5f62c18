using Torrora.Common.Filesystem;
using Torrora.Application.Utilities.IdResolution;

namespace Torrora.Media.Music
{
    /// <summary>Represents a music track in the library.</summary>
    public interface IMusicTrack : IDiscreteMediaItem, IMatchableMediaItem, IMediaItemStatus, ISupportingItem
    {
        /// <summary>Returns the name of the track.</summary>
        /// <returns>Returns the name of the track.</returns>
        string Title { get; }

        /// <summary>The type of track.</summary>
        TrackType TrackType { get; }

        /// <summary>Returns the name of the album where the track can be found.</summary>
        /// <returns>Returns the name of the album where the track can be found.</returns>
        IMusicAlbum Album { get; }

        /// <summary>Returns the name of the artist who sang the track.</summary>
        /// <returns>Returns the name of the artist who sang the track.</returns>
        IMusicArtist Artist { get; }

        /// <summary>Returns the name of genre where his track is categorized.</summary>
        /// <returns>Returns the name of genre where his track is categorized.</returns>
        IMusicGenre Genre { get; }

        /// <summary>Returns true if this track is part of a multi-artist compilation.</summary>
        bool IsPartOfCompilation { get; }

        /// <summary>Returns the name of the album artist of this track.</summary>
        /// <returns>Returns the name of the album artist of this track.</returns>
        IMusicArtist AlbumArtist { get; }

        /// <summary>Returns the length of the track in seconds.</summary>
        /// <returns>Returns the length of the track in seconds.</returns>
        int LengthInSecs { get; }

        /// <summary>Returns the track number of this track in the album that it is part of.</summary>
        /// <returns>Returns the track number of this track in the album that it is part of.</returns>
        int TrackNumber { get; }

        /// <summary>The track count contained in this track's album. A potential here is that the track count for the album can only be accurate when the album is refreshed.</summary>
        /// <returns>Returns the overall track count.</returns>
        int TrackCount { get; }

        /// <summary>Returns the disc number of this track, since in certain cases albums span over multiple discs.</summary>
        /// <returns>Returns the disc number of this track.</returns>
        int DiscNumber { get; }

        /// <summary>Returns the total number of discs for the album containing this track.</summary>
        /// <returns>Returns the total number of discs for the album containing this track.</returns>
        int DiscCount { get; }

        /// <summary>Returns the number of times this track was played.</summary>
        /// <returns>Returns the number of times this track was played.</returns>
        int PlayCount { get; }

        /// <summary>Returns the ratings of this music info.</summary>
        /// <returns>Returns the track ratings of this music info.</returns>
        int Rating { get; }

        /// <summary>Returns the album art of this music info.</summary>
        /// <returns>Returns the track artwork of this music info.</returns>
        IMetadataObject AlbumArt { get; }

        /// <summary>
        /// Id and LocalId are separate typed identifiers, so one cannot be passed where the other
        /// is expected.
        /// </summary>
        IntegerTrackId Id { get; }
        /// <summary>
        /// This is a second identifier for the same track with its own type, distinct from Id.
        /// </summary>
        IntegerTrackLocalId LocalId { get; }

        /// <summary>Get the track size if available. Note: This property should not return the file size! It should only return the size if the track metadata contained the size! Otherwise it should return null! </summary>
        long? EstimatedSizeInBytes { get; }

        /// <summary>True if this track has embedded album art.</summary>
        bool CopyAlbumArt { get; }

        /// <summary>The number of album art bytes of this track.</summary>
        long ArtSizeInBytes { get; }

        /// <summary>The track's total size, comprising the size of the track's data as well as any album art.  If the track is not available, then this value will be 0.</summary>
        long SizeIncludingArt { get; }

        /// <summary>Returns the path to this track's art that is embedded in the file itself.  Null if <see cref="CopyAlbumArt"/> is false or the art can't be located.</summary>
        IFilePath ArtFilePath { get; }

        /// <summary>Gets whether or not the track has DRM. <c>null</c> means that the property wasn't set.</summary>
        bool? HasDRM { get; set; }

        /// <summary>Gets the media encoding of the music track. Examples: AAC, MP3. <c>null</c> means that the property wasn't set.</summary>
        string Encoding { get; set; }

        /// <summary>
        /// This sets where the track lives from a plain path string, and unlike the other members
        /// it changes the track.
        /// </summary>
        void SetLocation(string path);

        System.DateTime DateAdded { get; }

        bool GenerateAlbumArtPath { get; }

        /// <summary>
        /// Title, album, artist and genre; two tracks with equal signatures have matching metadata.
        /// </summary>
        IMatchSignature MetadataSignature { get; }

        bool HasMatchingMetaData(IMusicTrack otherTrack);
    }

    /// <summary> Specifies the track type. </summary>
    public enum TrackType
    {
        /// <summary>The track is from an iTunes music track.</summary>
        ITunesRemote,
        /// <summary> The type of a local track. </summary>
        File,
        // A track the sync engine builds itself (Torrora.Media.Sync).
        TrackBuilder,
        /// <summary>The media sources' (Torrora.Media.Source) names: a cloud (remote) iTunes track and a local file.</summary>
        Unknown = ITunesRemote,
        Content = File,
    };
}
