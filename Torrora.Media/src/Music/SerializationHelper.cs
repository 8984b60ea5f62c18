/*
 * Converts music tracks and playlists between their live types and the flat serializable types, in
 * both directions. Tracks map field by field, with ids, artists, album, genre and paths wrapped
 * into their own types or unwrapped to plain values. Playlists keep only track ids, so
 * ToMusicPlaylist needs a dictionary of tracks already rebuilt, keyed by those same ids; restoring
 * a library therefore converts the tracks first and the playlists after them.
 */
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Music
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Rebuilds a MusicTrack; only the album name is stored, so the album's second constructor
        /// argument is null.
        /// </summary>
        public static MusicTrack ToMusicTrack(this SerializableMusicTrack musicTrack)
        {
            IFilePath artFilePath = null;
            // A null stored path means the source track had a generated art path or none, and it
            // stays null here.
            if (musicTrack.ArtFilePath != null)
            {
                artFilePath = new FilePath(musicTrack.ArtFilePath);
            }

            // LengthInMilliSecs is LengthInSecs times 1000, cast to uint; for example 245 s gives
            // 245000 ms. The product is computed as int, so lengths above 2147483 s overflow
            // before the cast.
            var music = new MusicTrack
            {
                Id = new IntegerTrackId(musicTrack.Id),
                Album = new MusicAlbum(musicTrack.Album, (string)null),
                AlbumArtist = new MusicArtist(musicTrack.AlbumArtist),
                Artist = new MusicArtist(musicTrack.Artist),
                ArtFilePath = artFilePath,
                ArtSizeInBytes = musicTrack.ArtSizeInBytes,
                CopyAlbumArt = musicTrack.CopyAlbumArt,
                DiscCount = musicTrack.DiscCount,
                DiscNumber = musicTrack.DiscNumber,
                Encoding = musicTrack.Encoding,
                EstimatedSizeInBytes = musicTrack.EstimatedSizeInBytes,
                Genre = new MusicGenre(musicTrack.Genre),
                HasDRM = musicTrack.HasDRM,
                IsPartOfCompilation = musicTrack.IsPartOfCompilation,
                LengthInSecs = musicTrack.LengthInSecs,
                LengthInMilliSecs = (uint)(musicTrack.LengthInSecs * 1000),
                LocalId = new IntegerTrackLocalId(musicTrack.LocalId),
                Name = musicTrack.Name,
                PlayCount = musicTrack.PlayCount,
                Rating = musicTrack.Rating,
                Title = musicTrack.Title,
                TrackCount = musicTrack.TrackCount,
                TrackNumber = musicTrack.TrackNumber,
                TrackType = musicTrack.TrackType,
                GenerateAlbumArtPath = musicTrack.GenerateAlbumArtPath,
                LastModified = musicTrack.LastModified,
                DateAdded = musicTrack.DateAdded
            };
            // Location is set through SetLocation rather than in the initializer; the string is
            // the original path written by ToSerializableMusicTrack.
            music.SetLocation(musicTrack.Location);

            return music;
        }

        /// <summary>
        /// Flattens any IMusicTrack; Id, LocalId, Album, AlbumArtist, Artist, Genre and FilePath
        /// must be non-null, since their members are read directly.
        /// </summary>
        public static SerializableMusicTrack ToSerializableMusicTrack(this IMusicTrack musicTrack)
        {
            string artFilePath = null;
            // With GenerateAlbumArtPath set, the art path is not stored, so after a round trip
            // ArtFilePath is null and GenerateAlbumArtPath is true.
            if (musicTrack.ArtFilePath != null && !musicTrack.GenerateAlbumArtPath)
            {
                artFilePath = musicTrack.ArtFilePath.OriginalPath;
            }

            // LengthInMilliSecs is not stored; a track with LengthInSecs 245 and 245700 ms comes
            // back from ToMusicTrack with 245000 ms.
            var music = new SerializableMusicTrack
            {
                Id = musicTrack.Id.AsInt64,
                Album = musicTrack.Album.Name,
                AlbumArtist = musicTrack.AlbumArtist.Name,
                Artist = musicTrack.Artist.Name,
                ArtFilePath = artFilePath,
                ArtSizeInBytes = musicTrack.ArtSizeInBytes,
                CopyAlbumArt = musicTrack.CopyAlbumArt,
                DiscCount = musicTrack.DiscCount,
                DiscNumber = musicTrack.DiscNumber,
                Encoding = musicTrack.Encoding,
                EstimatedSizeInBytes = musicTrack.EstimatedSizeInBytes,
                Genre = musicTrack.Genre.Name,
                HasDRM = musicTrack.HasDRM,
                IsPartOfCompilation = musicTrack.IsPartOfCompilation,
                LengthInSecs = musicTrack.LengthInSecs,
                LocalId = musicTrack.LocalId.AsInt64,
                Location = musicTrack.FilePath.OriginalPath,
                Name = musicTrack.Name,
                PlayCount = musicTrack.PlayCount,
                Rating = musicTrack.Rating,
                Title = musicTrack.Title,
                TrackCount = musicTrack.TrackCount,
                TrackNumber = musicTrack.TrackNumber,
                TrackType = musicTrack.TrackType,
                GenerateAlbumArtPath = musicTrack.GenerateAlbumArtPath,
                LastModified = musicTrack.LastModified,
                DateAdded = musicTrack.DateAdded,
            };

            return music;
        }

        /// <summary>
        /// Every id in TrackIds must be a key of allTracks, or the dictionary indexer throws
        /// KeyNotFoundException; a playlist made by the parameterless constructor has null TrackIds
        /// and cannot be converted.
        /// </summary>
        public static MusicPlaylist ToMusicPlaylist(this SerializablePlaylist musicPlaylist, Dictionary<long, IMusicTrack> allTracks)
        {
            var music = new MusicPlaylist(new IntegerPlaylistId(musicPlaylist.Id), musicPlaylist.Name, musicPlaylist.IsEditable);
            music.IsAllMediaList = musicPlaylist.IsAllMediaList;
            music.SetLastModified(musicPlaylist.LastModified);
            // A repeated id yields the same track object twice, keeping the stored order.
            var tracksFromIds = musicPlaylist.TrackIds.Select(trackId => allTracks[trackId]).ToList();
            music.SetTracks(tracksFromIds);
            return music;
        }

        public static SerializablePlaylist ToSerializablePlaylist(this IMusicPlaylist playlist)
        {
            // The constructor's empty TrackIds list is replaced by the initializer's list of ids,
            // in playlist order.
            var music = new SerializablePlaylist(playlist.Id.AsInt64, playlist.Name)
            {
                IsEditable = playlist.IsEditable,
                IsAllMediaList = playlist.IsAllMediaList,
                TrackIds = playlist.Tracks.Select(track => track.Id.AsInt64).ToList(),
                LastModified = playlist.LastModified
            };
            return music;
        }
    }
}
