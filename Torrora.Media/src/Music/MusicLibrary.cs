using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Media.Common;
using Torrora.Media.Music.Import;

namespace Torrora.Media.Music
{
    /// <summary>
    /// Represents a music library.
    /// </summary>
    public class MusicLibrary : DisposableBase, IMusicLibrary
    {
        #region Fields

        /// <summary>
        /// Holds the artists of the music library.
        /// </summary>
        private readonly IDictionary<IntegerArtistId, IMusicArtist> _artists;

        /// <summary>
        /// Holds the albums of the music library.
        /// </summary>
        private readonly IDictionary<IntegerAlbumId, IMusicAlbum> _albums;

        /// <summary>
        /// Holds the genres of the music library.
        /// </summary>
        private readonly IDictionary<IntegerGenreId, IMusicGenre> _genres;

        /// <summary>
        /// Holds the artists that are displayed as Album Artists.
        /// </summary>
        private readonly HashSet<IMusicArtist> _albumArtists;

        /// <summary>
        /// The library id.
        /// </summary>
        private readonly IntegerLibraryId _id;

        /// <summary>
        /// Holds the playlists of the music library.
        /// </summary>
        private readonly IDictionary<IntegerPlaylistId, IMusicPlaylist> _playlists;

        /// <summary>
        /// Holds the tracks of the music library by ID.
        /// </summary>
        private readonly IDictionary<IntegerTrackId, IMusicTrack> _tracks;

        /// <summary>
        /// Holds the tracks of the music library by location
        /// </summary>
        private readonly IDictionary<IFilePath, IMusicTrack> _tracksByLocation;

        /// <summary>
        /// Holds the album art of all the tracks.
        /// </summary>
        private readonly IDictionary<IntegerAlbumArtId, IMusicAlbumArt> _albumArt;

        /// <summary>
        /// Holds the top-level list for all the items.
        /// </summary>
        private readonly HashSet<IMediaItemList<IMusicTrack>> _topLevelMusicLists;

        /// <summary>
        /// Holds the synchronization object for this instance.
        /// </summary>
        private readonly object _mediaItemLock = new object();

        /// <summary>
        /// True if cached size is dirty and needs to be recalculated, false otherwise.
        /// </summary>
        private bool _isSizeDirty = true;

        /// <summary>
        /// Holds the cached size of the library.
        /// </summary>
        private long _cachedSize;

        /// <summary>
        /// A dummy artist for legacy shares with no artist.
        /// </summary>
        private readonly IMusicArtist _unknownArtist;

        /// <summary>
        /// A dummy album for legacy shares with no album.
        /// </summary>
        private readonly IMusicAlbum _unknownAlbum;

        /// <summary>
        /// A dummy genre for legacy shares with no genre.
        /// </summary>
        private readonly IMusicGenre _unknownGenre;

        #endregion Fields

        #region Lifetime

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicLibrary"/> class.
        /// </summary>
        public MusicLibrary() : this(new IntegerLibraryId(0))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicLibrary"/> class with the given ID.
        /// </summary>
        /// <param name="id">The Id of the library to create.</param>
        public MusicLibrary(IntegerLibraryId id)
        {
            _id = id;

            _artists = new Dictionary<IntegerArtistId, IMusicArtist>();
            _albums = new Dictionary<IntegerAlbumId, IMusicAlbum>();
            _albumArtists = new HashSet<IMusicArtist>();
            _genres = new Dictionary<IntegerGenreId, IMusicGenre>();
            _tracks = new Dictionary<IntegerTrackId, IMusicTrack>();
            _playlists = new Dictionary<IntegerPlaylistId, IMusicPlaylist>();
            _albumArt = new Dictionary<IntegerAlbumArtId, IMusicAlbumArt>();
            _tracksByLocation = new Dictionary<IFilePath, IMusicTrack>();

            // Unknown artist, album and genre are seeded so that AddTrack always has a fallback
            // entry. The unknown artist also seeds the album-artist set.
            _unknownArtist = new MusicArtist("Unknown");
            _artists.Add(_unknownArtist.Id, _unknownArtist);

            _unknownAlbum = new MusicAlbum("Unknown", "Unknown");
            _albums.Add(_unknownAlbum.Id, _unknownAlbum);

            _unknownGenre = new MusicGenre("Unknown");
            _genres.Add(_unknownGenre.Id, _unknownGenre);

            _albumArtists.Add(_unknownArtist);

            // AllMusicList is built here but left out of _topLevelMusicLists below, so id lookups
            // and FindMatchingMediaItem never return it.
            AllMusicList = new TopLevelMusicList(MusicLibraryConstants.AllMusicName, GetAllTracks);
            ArtistsList = new TopLevelMusicList(MusicLibraryConstants.ArtistsName, GetAllTracks);
            AlbumsList = new TopLevelMusicList(MusicLibraryConstants.AlbumsName, GetAllTracks);
            GenresList = new TopLevelMusicList(MusicLibraryConstants.GenresName, GetAllTracks);
            // The playlists view lists playlist entries and their tracks; the other four views
            // list every track.
            PlaylistsList = new TopLevelMusicList(MusicLibraryConstants.PlaylistsName, GetAllPlaylistItems);

            _topLevelMusicLists = new HashSet<IMediaItemList<IMusicTrack>>
            {
                ArtistsList, 
                AlbumsList, 
                GenresList, 
                PlaylistsList
            };
        }

        #endregion Lifetime

        #region Queries



        /// <summary>
        /// Returns a collection of all track lists in the library.
        /// </summary>
        /// <typeparam name="T">Type of the track list to find.</typeparam>
        /// <returns>
        /// A collection of all track lists available.
        /// </returns>
        public IEnumerable<T> GetTrackLists<T>() where T : IMediaItemList<IMusicTrack>
        {
            // Check each list for a match.
            if (typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)))
            {
                foreach (var playlist in Playlists)
                {
                    yield return (T)playlist;
                }
            }
            else if (typeof(T).IsAssignableFrom(typeof(IMusicArtist)))
            {
                foreach (var artist in Artists)
                {
                    yield return (T)artist;
                }
            }
            else if (typeof(T).IsAssignableFrom(typeof(IMusicGenre)))
            {
                foreach (var genre in Genres)
                {
                    yield return (T)genre;
                }
            }
            else if (typeof(T).IsAssignableFrom(typeof(IMusicAlbum)))
            {
                foreach (var album in Albums)
                {
                    yield return (T)album;
                }
            }
        }

        /// <summary>
        /// All the playlists in the library.
        /// </summary>
        public IEnumerable<IMusicPlaylist> Playlists
        {
            get
            {
                IList<IMusicPlaylist> result;
                lock (_mediaItemLock)
                {
                    result = _playlists.Values.ToList();
                }

                // The list is copied under the lock, so callers can enumerate it while the library
                // changes.
                return ConvertGeneric<IMusicPlaylist>.FromEnumerable(result);
            }
        }

        /// <summary>
        /// All the tracks in the library.
        /// </summary>
        /// <returns>Returns all track in the library.</returns>
        public IEnumerable<IMusicTrack> Tracks
        {
            get
            {
                IList<IMusicTrack> result;
                lock (_mediaItemLock)
                {
                    result = _tracks.Values.ToList();
                }

                return ConvertGeneric<IMusicTrack>.FromEnumerable(result);
            }
        }

        /// <summary>
        /// Total count of tracks in the library.
        /// </summary>
        /// <returns>Returns total count of tracks in the library.</returns>
        public int TrackCount
        {
            get
            {
                int result;
                lock (_mediaItemLock)
                {
                    result = _tracks.Count;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns whether or not the given track is in the library.
        /// </summary>
        /// <param name="track">The track to check for.</param>
        /// <returns><c>true</c> if the library contains the track; <c>false</c> otherwise.</returns>
        public bool ContainsTrack(IMusicTrack track)
        {
            bool result;

            lock (_mediaItemLock)
            {
                result = _tracks.ContainsKey(track.Id);
            }

            return result;
        }

        /// <summary>
        /// The top-level list that contains all lists for the library.
        /// </summary>
        public ITopLevelMusicList AllMusicList { get; private set; }

        /// <summary>
        /// The top-level list for artists.
        /// </summary>
        public ITopLevelMusicList ArtistsList { get; private set; }

        /// <summary>
        /// The top-level list for albums.
        /// </summary>
        public ITopLevelMusicList AlbumsList { get; private set; }

        /// <summary>
        /// The top-level list for genres.
        /// </summary>
        public ITopLevelMusicList GenresList { get; private set; }

        /// <summary>
        /// The top-level list for playlists.
        /// </summary>
        public ITopLevelMusicList PlaylistsList { get; private set; }

        /// <summary>
        /// All the artists in the library.
        /// </summary>
        public IEnumerable<IMusicArtist> Artists
        {
            get
            {
                IList<IMusicArtist> result;
                lock (_mediaItemLock)
                {
                    result = _artists.Values.ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// Library ID.
        /// </summary>
        public IntegerLibraryId Id
        {
            // This goes through the explicit IMediaItem.Id, which returns _id.
            get { return ((IMediaItem)this).Id as IntegerLibraryId; }
        }

        /// <summary>
        /// All the albums in the library;
        /// </summary>
        public IEnumerable<IMusicAlbum> Albums
        {
            get
            {
                IList<IMusicAlbum> result;
                lock (_mediaItemLock)
                {
                    result = _albums.Values.ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// All the genres in the library.
        /// </summary>
        public IEnumerable<IMusicGenre> Genres
        {
            get
            {
                IList<IMusicGenre> result;
                lock (_mediaItemLock)
                {
                    result = _genres.Values.ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// All the Album Artists in the library.
        /// </summary>
        public IEnumerable<IMusicArtist> AlbumArtists
        {
            get
            {
                IList<IMusicArtist> result;
                lock (_mediaItemLock)
                {
                    result = _albumArtists.ToList();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets total size in bytes of all music in the library. If no size can be
        /// determined 0 is returned.
        /// </summary>
        /// <returns>Total size of all music in the library in bytes.</returns>
        public virtual long GetSizeInBytes()
        {
            // The dirty flag and cached size are read and written without the lock, so concurrent
            // callers may compute the sum more than once. Each pass still walks a snapshot taken
            // from Tracks.
            if (_isSizeDirty)
            {
                var calculatedSize = 0L;
                foreach (var track in Tracks)
                {
                    long fileSize;
                    // Files whose size cannot be read add nothing, so the total counts only
                    // readable files. For example, three tracks of 4, 5 and an unreadable file
                    // give 9 bytes.
                    if (track.FilePath.TryGetFileSizeInBytes(out fileSize))
                    {
                        calculatedSize += fileSize;
                    }
                }
                _cachedSize = calculatedSize;
                _isSizeDirty = false;
            }

            return _cachedSize;
        }

        /// <summary>
        /// Check for a completed library.
        /// </summary>
        /// <returns><c>true</c> if the library has something in it; <c>false</c> otherwise.</returns>
        public bool HasContent()
        {
            return TrackCount > 0;
        }

        /// <summary>Gets a value indicating whether this library was loaded from a cached file.</summary>
        /// <value><c>true</c> if loaded from a cache; <c>false</c> otherwise.</value>
        public bool IsCached { get; private set; }

        /// <summary>
        /// Gest a media item from the library based on the given path.
        /// </summary>
        /// <param name="path">Path to the media item to return.</param>
        /// <param name="foundMediaItem">Media item matching the given path.</param>
        /// <returns>Returns <c>true</c> it the path is found, <c>false</c> otherwise.</returns>
        public bool TryGetMediaItemByPath(IFullPath path, out IMediaItem foundMediaItem)
        {
            foundMediaItem = null;

            // Determine if path is a file path with a supported extension.
            if (path == null || path as IFilePath == null)
            {
                return false;
            }

            IMusicTrack track;
            // Tracks are looked up by exact IFilePath key, so this depends on IFilePath equality.
            // Playlists are only scanned when no track owns the path.
            bool found;
            lock (_mediaItemLock)
            {
                found = _tracksByLocation.TryGetValue((IFilePath)path, out track);
            }
            if (found)
            {
                foundMediaItem = track;
                return true;
            }
            
            // Playlists is a snapshot, so this linear scan runs outside the lock.
            var playlist = Playlists.FirstOrDefault(playlist1 => DoesPlaylistMatchPath(playlist1, path));

            if (playlist != null)
            {
                foundMediaItem = playlist;
                return true;
            }

            return false;
        }

        private static bool DoesPlaylistMatchPath(IMusicPlaylist playlist, IFullPath path)
        {
            var playlistPath = playlist.FullPathOrNull();
            return playlistPath != null && playlistPath.Equals(path);
        }

        /// <summary>
        /// Finds a media item that matches the given media item.
        /// </summary>
        /// <param name="mediaItem">Media item to find.</param>
        /// <returns>Media item that matches the given media item if found, <c>null</c> otherwise.</returns>
        public IMediaItem FindMatchingMediaItem(IMediaItem mediaItem)
        {
            lock (_mediaItemLock)
            {
                // Type checks run in this order, so an item that implements more than one of these
                // interfaces is matched against the first collection only. Every call here
                // requires a non-null mediaItem, because the last branch reads mediaItem.Id.
                if (mediaItem is IMusicAlbum)
                {
                    return _albums.Values.FirstOrDefault(album => album.Matches(mediaItem));
                }
                else if (mediaItem is IMusicArtist)
                {
                    return _artists.Values.FirstOrDefault(artist => artist.Matches(mediaItem));
                }
                else if (mediaItem is IMusicPlaylist)
                {
                    return _playlists.Values.FirstOrDefault(playlist => playlist.Matches(mediaItem));
                }
                else if (mediaItem is IMusicTrack)
                {
                    return _tracks.Values.FirstOrDefault(track => track.Matches(mediaItem));
                }
                else if (mediaItem is IMusicGenre)
                {
                    return _genres.Values.FirstOrDefault(genre => genre.Matches(mediaItem));
                }
                else if (mediaItem.Id is IntegerTopLevelListId)
                {
                    return _topLevelMusicLists.FirstOrDefault(list => list.Id.Equals(mediaItem.Id));
                }
            }
            
            return null;
        }

        /// <summary>
        /// Returns the library's top-level media item list, also known as the 'All Music' list.
        /// </summary>
        /// <returns>The library's top-level media item list, also known as the 'All Music' list.</returns>
        public IMediaItem GetAllMediaItemList()
        {
            IMediaItem foundMediaItem;

            lock (_mediaItemLock)
            {
                // This returns the first playlist flagged IsAllMediaList, or null when there is
                // none, because FirstOrDefault on the pairs yields a default KeyValuePair with a
                // null Value.
                foundMediaItem = _playlists.FirstOrDefault(p => p.Value.IsAllMediaList).Value;
            }

            return foundMediaItem;
        }

        #endregion Queries

        #region Commands

        /// <summary>
        /// Clears out the cached size of the library, setting it to invalid.
        /// </summary>
        internal void InvalidateSizeCache()
        {
            _isSizeDirty = true;
            _cachedSize = 0;
        }

        /// <summary>
        /// Remove the given playlist from the library.  Will only work for virtual playlists that are not
        /// stored in the library database.
        /// </summary>
        /// <param name="playlist">Playlist to remove.</param>
        /// <returns><c>True</c> if the playlist is removed, <c>False</c> otherwise.</returns>
        public bool RemoveVirtualPlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            Validate.ParamNotNull(playlist.Id, "playlist.Id");

            bool result;

            lock (_mediaItemLock)
            {
                // Unlike RemovePlaylist, this leaves the size cache untouched.
                result = _playlists.Remove(playlist.Id);
            }

            return result;
        }

        /// <summary>
        /// Adds a track to an artist in the library.
        /// </summary>
        /// <param name="artist">Artist to add to the library.</param>
        /// <param name="track">Track to add the artist to.</param>
        public void AddArtist(IMusicArtist artist, IMusicTrack track)
        {
            lock (_mediaItemLock)
            {
                // Adding is idempotent by id. When the id already exists, the track is attached to
                // the stored artist, not the argument, and that stored instance must be a
                // MusicArtist.
                if (!_artists.ContainsKey(artist.Id))
                {
                    _artists.Add(artist.Id, artist);
                }

                ((MusicArtist)_artists[artist.Id]).AddTrack(track, false);
            }
        }

        /// <summary>
        /// Adds a new artist to the library without a track.
        /// </summary>
        /// <param name="artist">Artist to add to the library.</param>
        public void AddArtist(IMusicArtist artist)
        {
            lock (_mediaItemLock)
            {
                if (!_artists.ContainsKey(artist.Id))
                {
                    _artists.Add(artist.Id, artist);
                }
            }
        }

        /// <summary>
        /// Adds an album artist to the library.
        /// </summary>
        /// <param name="albumArtist">Album Artist to add to the library.</param>
        private void AddAlbumArtist(IMusicArtist albumArtist)
        {
            // Callers must hold _mediaItemLock, because this mutates _albumArtists; AddTrack calls
            // it under the lock.
            if (!_albumArtists.Contains(albumArtist))
            {
                _albumArtists.Add(albumArtist);
            }
        }

        /// <summary>
        /// Adds an album to the library and associates a track with it.
        /// </summary>
        /// <param name="album">Album to add to the library.</param>
        /// <param name="track">Track to add to the album.</param>
        public void AddAlbum(IMusicAlbum album, MusicTrack track = null)
        {
            lock (_mediaItemLock)
            {
                // As with artists, the first album added under an id wins and later instances with
                // the same id are ignored.
                if (!_albums.ContainsKey(album.Id))
                {
                    _albums.Add(album.Id, album);
                }
                if (track != null)
                {
                    ((MusicAlbum)_albums[album.Id]).AddTrack(track);
                }
            }
        }

        /// <summary>
        /// Adds a genre to the library and associates a track with it.
        /// </summary>
        /// <param name="genre">Genre to add to the library.</param>
        /// <param name="track">Track to add to the genre.</param>
        public void AddGenre(IMusicGenre genre, IMusicTrack track = null)
        {
            lock (_mediaItemLock)
            {
                if (!_genres.ContainsKey(genre.Id))
                {
                    _genres.Add(genre.Id, genre);
                }
                if (track != null)
                {
                    ((MusicGenre)_genres[genre.Id]).AddTrack(track, false);
                }
            }
        }

        /// <summary>
        /// Adds an external playlist only if its id is not yet used and every track in it is already in this library;
        /// otherwise it returns false without changing anything (the media sync engine's autofill playlist).
        /// </summary>
        public bool TryAddVirtualPlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            lock (_mediaItemLock)
            {
                if (this[playlist.Id] != null || playlist.Items.Any(track => this[track.Id] == null))
                {
                    return false;
                }
                _playlists[playlist.Id] = playlist;
                return true;
            }
        }

        /// <summary>
        /// Adds a playlist to the library.
        /// </summary>
        /// <param name="musicPlaylist">Playlist to add to the library.</param>
        public void AddPlaylist(IMusicPlaylist musicPlaylist)
        {
            lock (_mediaItemLock)
            {
                // A playlist whose id is already present is silently ignored, not replaced.
                if (!_playlists.ContainsKey(musicPlaylist.Id))
                {
                    _playlists.Add(musicPlaylist.Id, musicPlaylist);
                }
            }
        }

        /// <summary>
        /// Attempts to find and retrieve a list that matches the given list by playlist ID.
        /// </summary>
        /// <typeparam name="T">Type of list to search for.</typeparam>
        /// <param name="listToMatch">List to match by ID.</param>
        /// <param name="musicTrackList">The matched list, if any, null otherwise.</param>
        /// <returns><c>True</c> if the given playlist is matched successfully; <c>False</c> otherwise.</returns>
        public bool TryGetMusicList<T>(MusicTrackList listToMatch, out T musicTrackList) where T : MusicTrackList
        {
            // This scans every item GetMediaItems<T> yields, including null top-level entries when
            // T allows them, and takes the first match.
            musicTrackList =
                GetMediaItems<T>()
                .Where(list => list.Matches(listToMatch))
                .FirstOrDefault();

            return musicTrackList != null;
        }

        /// <summary>
        /// Returns a library filled with the information from the given track importer.
        /// </summary>
        /// <param name="importer">Track importer with the library information to import.</param>
        /// <param name="cancellationToken">Cancellation token for cancelling the operation.</param>
        /// <returns>A library filled with the information from the given track importer, excluding album art.</returns>
        public static MusicLibrary GetLibrary(IReadOnlyLibrarySimple importer, CancellationToken cancellationToken)
        {
            // The library takes the importer's id and cached flag; album art from the importer is
            // not copied.
            var library = new MusicLibrary(importer.Id);
            library.IsCached = importer.IsCached;

            foreach (var track in importer.Tracks)
            {
                // On cancellation, the partly built library is disposed and null is returned.
                // Callers must treat null as cancelled.
                if (cancellationToken.IsCancellationRequested)
                {
                    library.Dispose();
                    return null;
                }

                // The cast requires every imported track to be a MusicTrack; any other
                // implementation throws InvalidCastException.
                library.AddTrack((MusicTrack)track);
            }

            foreach (var playlist in importer.Playlists)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    library.Dispose();
                    return null;
                }

                // Each playlist is rebuilt as a new MusicPlaylist instead of storing the
                // importer's object. GenerateLocation runs before the tracks and timestamp are
                // set.
                var playlistToAdd = new MusicPlaylist(playlist.Id, playlist.Name, playlist.IsEditable);
                playlistToAdd.GenerateLocation();
                playlistToAdd.IsAllMediaList = playlist.IsAllMediaList;
                // The tracks are the library's tracks of the playlist's ids, so playlists that know their tracks
                // by id only (the playlist builders of the media sources' importers, Torrora.Media.Source) fill too; ids of tracks
                // the importer did not give are dropped.
                playlistToAdd.SetTracks(playlist.TrackIds.Where(library._tracks.ContainsKey).Select(id => library._tracks[id]).ToList());
                playlistToAdd.SetLastModified(playlist.LastModified);
                library.AddPlaylist(playlistToAdd);
            }

            return library;
        }

        /// <summary>
        /// Adds the given track to the library.
        /// </summary>
        /// <param name="track">Track to add to the library.</param>
        public virtual void AddTrack(MusicTrack track)
        {
            // Each of the four blocks below swaps a missing or nameless artist, album artist,
            // genre or album for the shared "Unknown" entry, both locally and on the track.
            // Writing it back to the track matters, because RemoveTrack looks up the album, artist
            // and genre by the track's own references.
            var artist = track.Artist;
            if (artist == null || String.IsNullOrEmpty(artist.Name))
            {
                artist = _unknownArtist;
                track.Artist = _unknownArtist;
            }
            AddArtist(artist, track);

            var albumArtist = track.AlbumArtist;
            if (albumArtist == null || String.IsNullOrEmpty(albumArtist.Name))
            {
                albumArtist = _unknownArtist;
                track.AlbumArtist = _unknownArtist;
            }
            lock (_mediaItemLock)
            {
                AddAlbumArtist(albumArtist);
            }

            var genre = track.Genre;
            if (genre == null || String.IsNullOrEmpty(genre.Name))
            {
                genre = _unknownGenre;
                track.Genre = _unknownGenre;
            }
            AddGenre(genre, track);

            // A track that already points at the unknown album by id is kept on the shared unknown
            // album instead of getting a new id from GenerateId.
            var album = track.Album;
            if (album == null || String.IsNullOrEmpty(album.Name) || album.Id == _unknownAlbum.Id)
            {
                album = _unknownAlbum;
                track.Album = _unknownAlbum;
            }
            else
            {
                // The album id is regenerated from this track before the lookup in AddAlbum, so
                // the album is keyed by whatever GenerateId yields for this track.
                album.GenerateId(track);
            }
            AddAlbum(album, track);

            // The track is stored under both its id and its file path in one locked step, so
            // _tracks and _tracksByLocation change together. A second track with the same id or
            // path overwrites the earlier entry.
            lock (_mediaItemLock)
            {
                if (track.CopyAlbumArt)
                {
                    var albumArt = new MusicAlbumArt(track);
                    // Album art is keyed by the art's own id; a later track whose art yields the
                    // same id replaces the earlier entry.
                    _albumArt[albumArt.Id] = albumArt;
                }
                _tracks[track.Id] = track;
                _tracksByLocation[track.FilePath] = track;
            }

            // Any added track can change the total size, so the cached value is dropped and
            // recomputed on the next GetSizeInBytes call.
            InvalidateSizeCache();
        }

        /// <summary>
        /// Removes the given track from the library.
        /// </summary>
        /// <param name="trackToRemove">Track to remove from the library.</param>
        /// <returns><c>true</c> if the track is removed; <c>false</c> otherwise.</returns>
        public virtual bool RemoveTrack(MusicTrack trackToRemove)
        {
            // The whole removal runs under one lock, so readers never see a track that has left
            // its album but is still in the track maps.
            lock (_mediaItemLock)
            {
                IMusicTrack track;
                // The stored instance is used from here on, not the argument, so the album, artist
                // and genre references are the ones recorded when the track was added.
                if (!_tracks.TryGetValue(trackToRemove.Id, out track))
                {
                    return false;
                }

                IMusicAlbum album;
                if (_albums.TryGetValue(track.Album.Id, out album))
                {
                    ((MusicAlbum)album).RemoveTrack(track);
                    // Emptied albums, artists and genres are dropped from the library. This
                    // includes the built-in unknown entries once their last track goes, and a
                    // later TryResolve for that id then falls back to the unknown instance but
                    // returns false.
                    if (album.Count == 0)
                    {
                        _albums.Remove(album.Id);
                    }
                }

                IMusicArtist artist;
                if (_artists.TryGetValue(track.Artist.Id, out artist))
                {
                    ((MusicArtist)artist).RemoveTrack(track);
                    if (artist.Count == 0)
                    {
                        _artists.Remove(artist.Id);
                    }
                }

                IMusicGenre genre;
                if (_genres.TryGetValue(track.Genre.Id, out genre))
                {
                    ((MusicGenre)genre).RemoveTrack(track);
                    if (genre.Count == 0)
                    {
                        _genres.Remove(genre.Id);
                    }
                }

                _tracks.Remove(track.Id);

                // Album artists and album art are left in place; only album, artist, genre and the
                // two track maps are pruned.
                _tracksByLocation.Remove(track.FilePath);
            }

            // Invalidated outside the lock; InvalidateSizeCache only sets two fields.
            InvalidateSizeCache();
            return true;
        }

        /// <summary>
        /// Removes the given playlist from the library.
        /// </summary>
        /// <param name="playlist">Playlist to remove from the library.</param>
        /// <returns><c>true</c> if the playlist is removed; <c>false</c> otherwise.</returns>
        public bool RemovePlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            bool result;

            lock (_mediaItemLock)
            {
                result = _playlists.Remove(playlist.Id);
                if (result)
                {
                    // Removing a playlist clears the size cache even though the size is summed
                    // from tracks only.
                    InvalidateSizeCache();
                }
            }

            return result;
        }

        #endregion Commands

        #region Enumerators

        /// <summary>
        /// Retrieves all the tracks in the library as a collection.
        /// </summary>
        /// <returns>All the tracks in the library.</returns>
        private IEnumerable<IFileMediaItem> GetAllTracks()
        {
            return Tracks;
        }

        /// <summary>
        /// Retrieves all the items in the playlists as a collection.
        /// </summary>
        /// <returns>All the items in the playlists.</returns>
        private IEnumerable<IFileMediaItem> GetAllPlaylistItems()
        {
            // Enumerate all playlists.
            foreach (var musicPlaylist in Playlists)
            {
                // The all-media playlist is skipped. Each other playlist is yielded first, then
                // its tracks, so a track in several playlists appears once per playlist.
                if (!musicPlaylist.IsAllMediaList)
                {
                    // Return the playlist.
                    yield return musicPlaylist;

                    // Enumerate each track, returning them.
                    foreach (var musicTrack in musicPlaylist.Tracks)
                    {
                        yield return musicTrack;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a collection of all top-level lists contained in the library.
        /// </summary>
        /// <typeparam name="T">Type of the media item to retrieve.</typeparam>
        /// <returns>A collection of all media items available that match T.</returns>
        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            // Unlike GetTrackLists, every branch is checked independently in both directions. So T
            // = IMediaItem yields tracks, playlists, artists, genres, albums and the four
            // top-level lists in turn.
            if (typeof(IMusicTrack).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(IMusicTrack)))
            {
                // The iteration variable is typed T, so the cast runs here; a T that tracks can't
                // convert to throws during enumeration.
                foreach (T track in Tracks)
                {
                    yield return (T)track;
                }
            }

            if (typeof(IMusicPlaylist).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(IMusicPlaylist)))
            {
                foreach (var playlist in Playlists)
                {
                    yield return (T)playlist;
                }
            }

            if (typeof(IMusicArtist).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(IMusicArtist)))
            {
                foreach (var artist in Artists)
                {
                    yield return (T)artist;
                }
            }

            if (typeof(IMusicGenre).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(IMusicGenre)))
            {
                foreach (var genre in Genres)
                {
                    yield return (T)genre;
                }
            }

            if (typeof(IMusicAlbum).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(IMusicAlbum)))
            {
                foreach (var album in Albums)
                {
                    yield return (T)album;
                }
            }

            if (typeof(ITopLevelMusicList).IsAssignableFrom(typeof(T)) ||
                typeof(T).IsAssignableFrom(typeof(ITopLevelMusicList)))
            {
                // The "as" conversion yields null for lists that are not a T, so callers may
                // receive null entries.
                yield return ArtistsList as T;
                yield return AlbumsList as T;
                yield return GenresList as T;
                yield return PlaylistsList as T;
            }
        }

        /// <summary>
        /// Gets a collection of all the leaf media items in this library.
        /// </summary>
        /// <returns>A collection of all the leaf media items in this library.</returns>
        public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
        {
            foreach (var track in Tracks)
            {
                yield return track;
            }
        }

        #endregion Enumerators

        #region Interface Indexers

        /// <summary>
        /// Retrieves the track, playlist, artist, album, album art, genre, or top-level list with the given ID.
        /// </summary>
        /// <param name="mediaItemId">The reference ID of the media item to resolve.</param>
        /// <returns>The track, playlist, artist, album, album art, genre, or top-level list with the given ID.</returns>
        public IMediaItem this[IMediaRef mediaItemId]
        {
            get
            {
                if (mediaItemId == null)
                    return null;

                IMediaItem matchedMediaItem;
                // If TryResolve fails, artist, album, genre and album-art ids throw even though
                // TryResolve supplied a fallback item. Track, playlist and top-level ids return
                // null instead.
                if (TryResolve(mediaItemId, out matchedMediaItem))
                {
                    return matchedMediaItem;
                }

                if (mediaItemId is IntegerArtistId ||
                    mediaItemId is IntegerAlbumId ||
                    mediaItemId is IntegerGenreId ||
                    mediaItemId is IntegerAlbumArtId)
                {
                    throw new KeyNotFoundException();
                }

                return null;
            }
        }

        /// <summary>
        /// Attempts to resolve a reference number to a media item.
        /// </summary>
        /// <param name="mediaItemId">The reference ID of the media item to resolve.</param>
        /// <param name="item">On out, the resolved media item, null otherwise.</param>
        /// <returns><c>true</c> if the resolution succeeds, false otherwise.</returns>
        public bool TryResolve(IMediaRef mediaItemId, out IMediaItem item)
        {
            // Each id type is tested in turn, and the first type that matches decides the result.
            // For artist, album and genre ids that are not found, item is still set to the
            // matching unknown entry while false is returned, so callers must check the return
            // value and not just whether item is null.
            item = null;

            lock (_mediaItemLock)
            {
                {
                    var trackId = mediaItemId as IntegerTrackId;
                    if (trackId != null)
                    {
                        IMusicTrack track;
                        if (_tracks.TryGetValue(trackId, out track))
                        {
                            item = track;
                            return true;
                        }

                        return false;
                    }
                }

                {
                    var playlistId = mediaItemId as IntegerPlaylistId;
                    // A playlist id that is not found falls through to the remaining checks and
                    // ends at the final return false.
                    if (playlistId != null && _playlists.TryGetValue(playlistId, out var playlist))
                    {
                        item = playlist;
                        return true;
                    }
                }

                {
                    var artistId = mediaItemId as IntegerArtistId;
                    if (artistId != null)
                    {
                        IMusicArtist artist;
                        if (_artists.TryGetValue(artistId, out artist))
                        {
                            item = artist;
                            return true;
                        }

                        item = _unknownArtist;
                        return false;
                    }
                }

                {
                    var albumId = mediaItemId as IntegerAlbumId;
                    if (albumId != null)
                    {
                        IMusicAlbum album;
                        if (_albums.TryGetValue(albumId, out album))
                        {
                            item = album;
                            return true;
                        }

                        item = _unknownAlbum;
                        return false;
                    }
                }

                {
                    var genreId = mediaItemId as IntegerGenreId;
                    if (genreId != null)
                    {
                        IMusicGenre genre;
                        if (_genres.TryGetValue(genreId, out genre))
                        {
                            item = genre;
                            return true;
                        }

                        item = _unknownGenre;
                        return false;
                    }
                }

                {
                    var albumArtId = mediaItemId as IntegerAlbumArtId;
                    if (albumArtId != null)
                    {
                        IMusicAlbumArt albumArt;
                        if (_albumArt.TryGetValue(albumArtId, out albumArt))
                        {
                            item = albumArt;
                            return true;
                        }

                        // On a miss for album art, the fallback item is the unknown artist and the
                        // result is false.
                        item = _unknownArtist;
                        return false;
                    }
                }

                {
                    var topLevelMediaListId = mediaItemId as IntegerTopLevelListId;
                    if (topLevelMediaListId != null)
                    {
                        // Only artists, albums, genres and playlists top-level lists are searched;
                        // AllMusicList is not in _topLevelMusicLists.
                        item = _topLevelMusicLists.FirstOrDefault(list => list.Id.Equals(mediaItemId));
                        return item != null;
                    }
                }
            }

            return false;
        }

        #endregion Interface Indexers

        #region Interface Implementation

        #region IMediaItemList

        /// <summary>
        /// Gets the ID of the library.
        /// </summary>
        IMediaRef IMediaItem.Id
        {
            // No guardian since this is a trivial getter.
            get { return _id; }
        }

        /// <summary>
        /// Retrieves the location of the media item.
        /// </summary>
        public ILocation Location
        {
            get { return null; }
        }

        /// <summary>
        /// Name of the library.
        /// </summary>
        public string Name
        {
            // Name throws on every call; callers going through IMediaItem must not read it.
            get { throw new NotSupportedException(); }
        }

        #endregion IMediaItemList

        #endregion Interface Implementation

        #region IMusicLibrary

        /// <summary>
        /// The playlist flagged IsAllMediaList (see GetAllMediaItemList), or null.
        /// </summary>
        public IMusicPlaylist CompletePlaylist
        {
            get { return GetAllMediaItemList() as IMusicPlaylist; }
        }

        public bool UpdateTrackDRMStatus(IntegerTrackId trackId, bool? hasDRM)
        {
            IMusicTrack track;
            if (TryResolve(trackId, out track))
            {
                track.HasDRM = hasDRM;
                return true;
            }
            return false;
        }

        public bool UpdateTrackEncoding(IntegerTrackId trackId, string encoding)
        {
            IMusicTrack track;
            if (TryResolve(trackId, out track))
            {
                track.Encoding = encoding;
                return true;
            }
            return false;
        }

        // The typed resolvers go through TryResolve(IMediaRef, out IMediaItem); a miss gives false
        // (with the unknown entry for artist, album and genre ids), and Resolve then throws.
        public bool TryResolve(IntegerTrackId id, out IMusicTrack item) { return TryResolveAs(id, out item); }
        public bool TryResolve(IntegerPlaylistId id, out IMusicPlaylist item) { return TryResolveAs(id, out item); }
        public bool TryResolve(IntegerArtistId id, out IMusicArtist item) { return TryResolveAs(id, out item); }
        public bool TryResolve(IntegerGenreId id, out IMusicGenre item) { return TryResolveAs(id, out item); }
        public bool TryResolve(IntegerAlbumId id, out IMusicAlbum item) { return TryResolveAs(id, out item); }
        public IMusicTrack Resolve(IntegerTrackId id) { return ResolveAs<IMusicTrack>(id); }
        public IMusicPlaylist Resolve(IntegerPlaylistId id) { return ResolveAs<IMusicPlaylist>(id); }
        public IMusicArtist Resolve(IntegerArtistId id) { return ResolveAs<IMusicArtist>(id); }
        public IMusicGenre Resolve(IntegerGenreId id) { return ResolveAs<IMusicGenre>(id); }
        public IMusicAlbum Resolve(IntegerAlbumId id) { return ResolveAs<IMusicAlbum>(id); }

        private bool TryResolveAs<T>(IMediaRef id, out T item) where T : class
        {
            IMediaItem found;
            bool resolved = TryResolve(id, out found);
            item = found as T;
            return resolved;
        }

        private T ResolveAs<T>(IMediaRef id) where T : class
        {
            T item;
            if (!TryResolveAs(id, out item))
            {
                throw new KeyNotFoundException();
            }
            return item;
        }

        #endregion IMusicLibrary

        #region IMediaItemProvider

        /// <summary>
        /// Determines if the provider is the top-level provider for all items.
        /// </summary>
        public bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion IMediaItemProvider
    }
}
