/*
 * Wraps a cover-art image file, taken from a track or an album, as a media item tied to that
 * album. Both constructors build the id from the hash of the art file's native path and derive the
 * match signature from the album's, so art of matching albums matches. File size is read lazily
 * and cached, and equality goes through the id.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Music
{
    public class MusicAlbumArt : IMusicAlbumArt
    {
        private long? _cachedSize;

        /// <summary>
        /// The track's Album and art path must be set, since the album's signature is read and the
        /// path hashed.
        /// </summary>
        public MusicAlbumArt(IMusicTrack musicTrack)
        {
            FilePath = musicTrack.ArtFilePath;
            Location = new FileLocation(musicTrack.ArtFilePath);
            Id = new IntegerAlbumArtId(FilePath.NativePath.GetHashCode());
            Album = musicTrack.Album;

            MatchSignature = new AlbumArtMatchSignature(Album.MatchSignature.ToString());
        }

        public MusicAlbumArt(IMusicAlbum musicAlbum)
        {
            FilePath = musicAlbum.ArtFilePath;
            Location = new FileLocation(musicAlbum.ArtFilePath);
            Id = new IntegerAlbumArtId(FilePath.NativePath.GetHashCode());
            Album = musicAlbum;

            MatchSignature = new AlbumArtMatchSignature(Album.MatchSignature.ToString());
        }

        #region Properties

        public IntegerAlbumArtId Id { get; private set; }

        public IMusicAlbum Album { get; private set; }

        IMediaRef IMediaItem.Id => Id;

        public IFilePath FilePath { get; private set; }

        public long FileSize
        {
            get
            {
                // Only a successful read is cached; a failure returns 0 and the next call tries
                // again.
                if (_cachedSize == null)
                {
                    long fileSize;
                    if (FilePath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.ReturnCachedOnFailure, out fileSize))
                    {
                        _cachedSize = fileSize;
                    }
                }

                return _cachedSize ?? 0;   
            }
        }

        /// <summary>
        /// Read on every call, unlike FileSize.
        /// </summary>
        public DateTime LastModified => this.FilePath.FileSystemInfo.LastWriteTimeUtc;

        public ILocation Location { get; private set; }

        public string Name => FilePath.FileNameWithoutExtension;

        public IMatchSignature MatchSignature { get; set; }

        #endregion

        public override bool Equals(object obj)
        {
            var musicAlbumArt = obj as MusicAlbumArt;
            // Only the hash codes of the ids are compared, not the paths themselves.
            return musicAlbumArt != null && musicAlbumArt.GetHashCode() == GetHashCode();
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
