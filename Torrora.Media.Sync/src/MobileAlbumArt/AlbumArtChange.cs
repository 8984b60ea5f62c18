/*
 * Pairs an album id with an art file path; both are settable.
 */
using Torrora.Common.Filesystem;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileAlbumArt {
    public class AlbumArtChange {
        public IntegerAlbumId AlbumId { get; set; }
        public IFilePath AlbumArtPath { get; set; }
    }
}
