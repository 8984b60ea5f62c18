/*
 * Declares album art as a media item that is linked to its album.
 */
namespace Torrora.Media.Music
{
    public interface IMusicAlbumArt : IDiscreteMediaItem, IFileMediaItem, IMediaItem, IMatchableMediaItem
    {
        IntegerAlbumArtId Id { get; }

        IMusicAlbum Album { get; }
    }
}
