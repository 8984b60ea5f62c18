/*
 * Looks up, once per media collection, the integer atom that Windows Media Player assigns to each
 * of a fixed set of attribute names, so callers can read attributes by atom instead of by string
 * name. All lookups happen in the constructor, and the properties are read-only after that, so an
 * instance reflects only the collection it was built from.
 */
using Torrora.Common.Utilities;
using WMPLib;

namespace Torrora.Media.Source.WindowsMedia
{
  /// <summary>
  /// Class to cache the atom ids for common media attributes in the WMP library.
  /// </summary>
  [SuppressCoverageAttribute]
  public class MediaAttributeAtomIds
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MediaAttributeAtomIds"/> class.
    /// </summary>
    /// <param name="collection">The media collection.</param>
    public MediaAttributeAtomIds(IWMPMediaCollection collection)
    {
      // A null collection fails here, before any COM call on it is made.
      Validate.ParamNotNull(collection, "collection");
      // Each lookup is a separate COM call on the collection; an exception from any of them
      // propagates out of the constructor, and no instance is produced.
      Album = collection.getMediaAtom("Album");
      AlbumArtist = collection.getMediaAtom("AlbumArtist");
      AudioTrackId = collection.getMediaAtom("TrackingID");
      Author = collection.getMediaAtom("Author");
      CollectionId = collection.getMediaAtom("WM/WMCollectionID");
      FileSize = collection.getMediaAtom("FileSize");
      Genre = collection.getMediaAtom("Genre");
      MediaType = collection.getMediaAtom("MediaType");
      PlayCount = collection.getMediaAtom("UserPlayCount");
      Playlist = collection.getMediaAtom("TrackingID");
      Rating = collection.getMediaAtom("UserRating");
      TrackNumber = collection.getMediaAtom("WM/TrackNumber");
      UnknownMediaAlbum = collection.getMediaAtom("WM/AlbumTitle");
      UnknownMediaAuthor = collection.getMediaAtom("WM/AlbumArtist");
      UnknownMediaGenre = collection.getMediaAtom("WM/Genre");
      UnknownTrack = collection.getMediaAtom("WM/WMContentID");
    }

    /// <summary>
    /// The values stay fixed after construction because the setters are private and only the
    /// constructor assigns them.
    /// </summary>
    public int AlbumArtist { get; private set; }
    public int Author { get; private set; }
    public int AudioTrackId { get; private set; }
    public int Album { get; private set; }
    public int CollectionId { get; private set; }
    public int FileSize { get; private set; }
    public int Genre { get; private set; }
    public int MediaType { get; private set; }
    public int PlayCount { get; private set; }
    public int Playlist { get; private set; }
    public int Rating { get; private set; }
    public int TrackNumber { get; private set; }
    public int UnknownMediaAlbum { get; private set; }
    public int UnknownMediaAuthor { get; private set; }
    public int UnknownMediaGenre { get; private set; }
    public int UnknownTrack { get; private set; }
  }
}
