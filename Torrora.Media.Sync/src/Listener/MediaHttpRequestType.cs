/*
 * Kinds of HTTP request the media listener tells apart; Unknown comes first, so it is 0 and the
 * default.
 */
namespace Torrora.Media.Sync.Listener
{
  public enum MediaHttpRequestType
  {
    Unknown,
    Ping,
    LibraryQuery,
    LibraryUpdate,
    LibraryUpdateWithChanges,
    AlbumArtDownload,
    AlbumArtDownloadConfirmation,
    TrackMetadata,
    TrackDownload,
    TrackDownloadComplete,
    LibraryUpdateConfirmation,
    IncrementalLibraryUpdate,
    Troubleshooting
  }
}
