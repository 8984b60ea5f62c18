/*
 * Holds an in-memory music library: tracks, playlists, artists, album artists, albums and genres,
 * each kept in a dictionary keyed by its typed id. GetLibrary creates the library and passes each
 * imported track through AddTrack. AddTrack swaps the track's artist, album artist, genre and
 * album for the library's shared instances, falling back to the "Unknown" ones created in the
 * constructor, and GetLibrary then rebuilds playlists from track ids. The playlist with id 0,
 * created first by the constructor, is the complete playlist that every added track joins. Lookups
 * go through the typed Resolve/TryResolve overloads or the IMediaRef indexer, and a lazily
 * computed byte size is reset whenever tracks or playlists are added or removed.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Services.Tasks;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    public class MusicLibrary : DisposableBase, IMusicLibrary
    {
        /// <summary>
        /// Last album art recorded per album id; AddAlbum seeds a null entry and each AddTrack
        /// overwrites it with the art of the most recent track on that album, null included.
        /// </summary>
        private readonly Dictionary<IntegerAlbumId, IMetadataObject> _albumArtCache;
        private readonly Dictionary<IntegerArtistId, IMusicArtist> _artists;
        private readonly Dictionary<IntegerAlbumId, IMusicAlbum> _albums;
        private readonly Dictionary<IntegerGenreId, IMusicGenre> _genres;
        private readonly Dictionary<IntegerArtistId, IMusicArtist> _albumArtists;
        private readonly IntegerLibraryId _id;
        /// <summary>
        /// Reference counts per track id; entries are created by AddReferenceToTrack, clamped at
        /// zero by RemoveReferenceToTrack and never deleted.
        /// </summary>
        private readonly Dictionary<IntegerTrackId, int> _idRefCountMap;
        private readonly Dictionary<IntegerPlaylistId, IMusicPlaylist> _playlists;
        private readonly Dictionary<IntegerTrackId, IMusicTrack> _tracks;
        /// <summary>
        /// Sum from the last SizeInBytes computation, meaningful only while _isSizeDirty is false;
        /// the flag starts true so the first read computes it.
        /// </summary>
        private long _cachedSize;
        private bool _isSizeDirty = true;
        /// <summary>
        /// Sentinel entries substituted in AddTrack when a track's artist, album artist, genre or
        /// album is null or has an empty name.
        /// </summary>
        private IMusicArtist _unknownArtist;
        private MusicAlbum _unknownAlbum;
        private IMusicGenre _unknownGenre;

        /// <summary>
        /// Seeds the sentinel items before anything else so AddTrack can always index _artists,
        /// _albumArtists, _genres and _albums by their ids. The unknown artist is registered both
        /// as an artist and as an album artist and is linked to the unknown album.
        /// </summary>
        public MusicLibrary(IntegerLibraryId id)
        {
            _id = id;
            _artists = new Dictionary<IntegerArtistId, IMusicArtist>();
            _albums = new Dictionary<IntegerAlbumId, IMusicAlbum>();
            _albumArtists = new Dictionary<IntegerArtistId, IMusicArtist>();
            _genres = new Dictionary<IntegerGenreId, IMusicGenre>();
            _tracks = new Dictionary<IntegerTrackId, IMusicTrack>();
            _playlists = new Dictionary<IntegerPlaylistId, IMusicPlaylist>();
            _idRefCountMap = new Dictionary<IntegerTrackId, int>();
            _albumArtCache = new Dictionary<IntegerAlbumId, IMetadataObject>();

            _unknownArtist = new MusicArtist(this, "Unknown");
            _artists[_unknownArtist.Id] = _unknownArtist;

            _unknownAlbum = new MusicAlbum("Unknown", "Unknown", this);
            _unknownAlbum.AddArtist(_unknownArtist.Id);
            _albums[_unknownAlbum.Id] = _unknownAlbum;

            _unknownGenre = new MusicGenre(this, "Unknown");
            _genres[_unknownGenre.Id] = _unknownGenre;

            _albumArtists[_unknownArtist.Id] = _unknownArtist;

            AddAlbumArt(_unknownAlbum.Id, null);

            // _playlists is still empty here, so GetNewPlaylistId returns 0, which is the key
            // CompletePlaylist reads; this must stay the first playlist added.
            AddPlaylist("Unknown", GetNewPlaylistId(), false, false);
        }

        /// <summary>
        /// Picks one collection by the first branch whose type can be assigned to T, that is, T is
        /// IMusicPlaylist, IMusicArtist, IMusicGenre, IMusicAlbum or a base of one of them. Because
        /// the playlist test comes first, a shared base such as IMediaItemList&lt;IMusicTrack&gt;
        /// yields only playlists; a T matching none yields nothing.
        /// </summary>
        public IEnumerable<T> GetTrackLists<T>() where T : IMediaItemList<IMusicTrack>
        {
            if (typeof (T).IsAssignableFrom(typeof (IMusicPlaylist)))
            {
                foreach (var list in _playlists.Values)
                {
                    yield return (T) list;
                }
            }
            else if (typeof (T).IsAssignableFrom(typeof (IMusicArtist)))
            {
                foreach (var list in _artists.Values)
                {
                    yield return (T) list;
                }
            }
            else if (typeof (T).IsAssignableFrom(typeof (IMusicGenre)))
            {
                foreach (var list in _genres.Values)
                {
                    yield return (T) list;
                }
            }
            else if (typeof (T).IsAssignableFrom(typeof (IMusicAlbum)))
            {
                foreach (var list in _albums.Values)
                {
                    yield return (T) list;
                }
            }
        }

        #region IMusicLibrary Members

        public IEnumerable<IMusicPlaylist> Playlists
        {
            get { return ConvertGeneric<IMusicPlaylist>.FromEnumerable<IMusicPlaylist>(_playlists.Values); }
        }

        public IEnumerable<IMusicTrack> Tracks
        {
            get { return ConvertGeneric<IMusicTrack>.FromEnumerable<IMusicTrack>(_tracks.Values); }
        }

        public int TrackCount
        {
            get { return _tracks.Count; }
        }

        #endregion

        #region IReadOnlyLibrarySimple Members

        public IEnumerable<IMusicArtist> Artists
        {
            get
            {
                foreach (var artist in _artists.Values)
                {
                    yield return artist;
                }
            }
        }

        #endregion

        #region IMediaLibrary Members

        public IntegerLibraryId Id
        {
            // Reads the explicitly implemented IMediaItem.Id, which returns _id, and casts it back
            // to the concrete id type.
            get { return ((IMediaItem) this).Id as IntegerLibraryId; }
        }

        public IMusicPlaylist CompletePlaylist
        {
            // Relies on the constructor having stored the complete playlist under id 0; the
            // dictionary indexer throws KeyNotFoundException if no playlist has that id.
            get { return _playlists[new IntegerPlaylistId(0)]; }
        }

        public IEnumerable<IMusicAlbum> Albums
        {
            get
            {
                foreach (var album in _albums.Values)
                {
                    yield return album;
                }
            }
        }

        public IEnumerable<IMusicGenre> Genres
        {
            get
            {
                foreach (var genre in _genres.Values)
                {
                    yield return genre;
                }
            }
        }

        public IEnumerable<IMusicArtist> AlbumArtists
        {
            get
            {
                foreach (var albumArtist in _albumArtists.Values)
                {
                    yield return albumArtist;
                }
            }
        }

        /// <summary>
        /// Recomputed only after InvalidateSizeCache. It sums the file sizes of all tracks and
        /// skips any whose TryGetFileSizeInBytes fails, so three tracks of 4 bytes, 5 bytes and an
        /// unreadable size report 9.
        /// </summary>
        public long SizeInBytes
        {
            get
            {
                if (_isSizeDirty)
                {
                    long size = 0;
                    long length;
                    foreach (var track in Tracks)
                    {
                        if (track.Location.TryGetFileSizeInBytes(out length))
                        {
                            size += length;
                        }
                    }
                    _cachedSize = size;
                    _isSizeDirty = false;
                }
                return _cachedSize;
            }
        }

        public bool HasContent()
        {
            return TrackCount > 0;
        }

        /// <summary>
        /// Copied from the importer in GetLibrary and not set anywhere else in this class.
        /// </summary>
        public bool IsCached { get; private set; }

        /// <summary>
        /// Marks the size stale so the next SizeInBytes read walks every track again.
        /// </summary>
        internal void InvalidateSizeCache()
        {
            _isSizeDirty = true;
            _cachedSize = 0;
        }

        #endregion

        #region IIdResolver<IntegerTrackId,IMusicTrack> Members

        /// <summary>
        /// Each Resolve overload wraps the matching TryResolve and throws
        /// ArgumentOutOfRangeException when the id is absent instead of returning null.
        /// </summary>
        public IMusicTrack Resolve(IntegerTrackId id)
        {
            IMusicTrack track;
            if (!TryResolve(id, out track))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return track;
        }

        #endregion

        #region IIdResolver<IntegerPlaylistId,IMusicPlaylist> Members

        public IMusicPlaylist Resolve(IntegerPlaylistId id)
        {
            IMusicPlaylist playlist;
            if (!TryResolve(id, out playlist))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return playlist;
        }

        #endregion

        #region IIdResolver<IntegerArtistId,IMusicArtist> Members

        public IMusicArtist Resolve(IntegerArtistId id)
        {
            IMusicArtist artist;
            if (!TryResolve(id, out artist))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return artist;
        }

        #endregion

        #region IIdResolver<IntegerAlbumId,IMusicAlbum> Members

        public IMusicAlbum Resolve(IntegerAlbumId id)
        {
            IMusicAlbum album;
            if (!TryResolve(id, out album))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return album;
        }

        #endregion

        #region IIdResolver<IntegerGenreId,IMusicGenre> Members

        public IMusicGenre Resolve(IntegerGenreId id)
        {
            IMusicGenre genre;
            if (!TryResolve(id, out genre))
            {
                throw new ArgumentOutOfRangeException("id");
            }
            return genre;
        }

        #endregion

        /// <summary>
        /// Plain dictionary lookups that return false with a default out value when the id is
        /// absent; a null id makes the dictionary throw ArgumentNullException.
        /// </summary>
        public bool TryResolve(IntegerTrackId id, out IMusicTrack trackFound)
        {
            return _tracks.TryGetValue(id, out trackFound);
        }

        public bool TryResolve(IntegerPlaylistId id, out IMusicPlaylist playlistFound)
        {
            return _playlists.TryGetValue(id, out playlistFound);
        }

        public bool TryResolve(IntegerArtistId id, out IMusicArtist artistFound)
        {
            return _artists.TryGetValue(id, out artistFound);
        }

        public bool TryResolve(IntegerAlbumId id, out IMusicAlbum albumFound)
        {
            return _albums.TryGetValue(id, out albumFound);
        }

        public bool TryResolve(IntegerGenreId id, out IMusicGenre genreFound)
        {
            return _genres.TryGetValue(id, out genreFound);
        }

        /// <summary>
        /// Changes the stored track object in place, so any holder of the same instance sees the
        /// new value; returns false for an unknown id.
        /// </summary>
        public bool UpdateTrackEncoding(IntegerTrackId trackId, string encoding)
        {
            IMusicTrack oldTrack;
            if (_tracks.TryGetValue(trackId, out oldTrack))
            {
                oldTrack.Encoding = encoding;
                return true;
            }
            return false;
        }

        public bool UpdateTrackDRMStatus(IntegerTrackId trackId, bool? hasDrm)
        {
            IMusicTrack oldTrack;
            if (_tracks.TryGetValue(trackId, out oldTrack))
            {
                oldTrack.HasDRM = hasDrm;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers an externally built playlist only if its id maps to nothing in the library,
        /// checked through the indexer, and every track it lists is present; an empty playlist
        /// passes. The playlist is stored as given, with no SetOwner call.
        /// </summary>
        public bool TryAddVirtualPlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            Validate.ParamNotNull(playlist.Id, "playlist.Id");

            if (this[playlist.Id] != null)
            {
                return false;
            }

            bool containsAll = true;
            // Stops at the first track whose id the indexer cannot find.
            foreach (IMusicTrack track in playlist.Items)
            {
                if (this[track.Id] == null)
                {
                    containsAll = false;
                    break;
                }
            }

            if (containsAll)
            {
                _playlists[playlist.Id] = playlist;

                return true;
            }

            // containsAll is false on this path, so both rejection cases return false.
            return containsAll;
        }

        /// <summary>
        /// Unlike RemovePlaylist, this removes whatever is stored under the playlist's id and
        /// returns whether an entry existed.
        /// </summary>
        public bool RemoveVirtualPlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            Validate.ParamNotNull(playlist.Id, "playlist.Id");

            return _playlists.Remove(playlist.Id);
        }

        /// <summary>
        /// The first instance seen for an artist id becomes the library's copy and is re-owned;
        /// later tracks with the same id are attached to that stored copy, not to the instance they
        /// carry.
        /// </summary>
        private void AddArtist(IMusicArtist artist, IMusicTrack track)
        {
            if (!_artists.ContainsKey(artist.Id))
            {
                ((MusicItem) artist).SetOwner(this);
                _artists[artist.Id] = artist;
            }
            ((MusicArtist) _artists[artist.Id]).AddTrack(track.Id, true);
        }

        /// <summary>
        /// Same first-wins rule as AddArtist, kept in a separate map; no track ids are recorded on
        /// album artists.
        /// </summary>
        private void AddAlbumArtist(IMusicArtist albumArtist)
        {
            if (!_albumArtists.ContainsKey(albumArtist.Id))
            {
                ((MusicItem) albumArtist).SetOwner(this);
                _albumArtists[albumArtist.Id] = albumArtist;
            }
        }

        /// <summary>
        /// Unlike the other Add helpers, this accepts albums that are not MusicItem without
        /// re-owning them. A new album gets a null art entry, which AddTrack overwrites right
        /// after.
        /// </summary>
        private void AddAlbum(IMusicAlbum album)
        {
            if (!_albums.ContainsKey(album.Id))
            {
                var musicItem = album as MusicItem;
                if (musicItem != null)
                {
                    musicItem.SetOwner(this);
                }
                _albums[album.Id] = album;
                _albumArtCache[album.Id] = null;
            }
        }

        private void AddGenre(IMusicGenre genre, IMusicTrack track)
        {
            if (!_genres.ContainsKey(genre.Id))
            {
                ((MusicItem) genre).SetOwner(this);
                _genres[genre.Id] = genre;
            }
            ((MusicGenre) _genres[genre.Id]).AddTrack(track.Id, true);
        }

        /// <summary>
        /// Returns the existing playlist when the id is taken, ignoring the name and flags passed
        /// in; GetLibrary relies on this so an imported playlist with id 0 maps to the complete
        /// playlist.
        /// </summary>
        private IMusicPlaylist AddPlaylist(string playlistName, IntegerPlaylistId id, bool isEditable, bool isAllMusicPlaylist)
        {
            if (_playlists.ContainsKey(id))
            {
                return Resolve(id);
            }

            var newPlaylist = new MusicPlaylist(this, id, playlistName, isEditable, isAllMusicPlaylist);
            _playlists[newPlaylist.Id] = newPlaylist;

            InvalidateSizeCache();

            return newPlaylist;
        }

        /// <summary>
        /// Overwrites unconditionally, so the cache holds the art of the last track added to that
        /// album, even when it is null.
        /// </summary>
        private void AddAlbumArt(IntegerAlbumId id, IMetadataObject art)
        {
            _albumArtCache[id] = art;
        }

        /// <summary>
        /// Builds a new library from the importer in two passes: all tracks first, so the playlist
        /// pass can drop ids the library does not hold. Cancellation is polled before every track,
        /// every playlist and every playlist entry; on cancel the partly built library is disposed
        /// and null is returned.
        /// </summary>
        public static MusicLibrary GetLibrary(IReadOnlyLibrarySimple importer, ICancelable task)
        {
            MusicLibrary library = new MusicLibrary(importer.Id);

            library.IsCached = importer.IsCached;
            // The foreach casts each importer track to MusicTrack, since AddTrack needs the
            // concrete type to re-own and relink it.
            foreach (MusicTrack track in importer.Tracks)
            {
                if (task.IsCancelRequested)
                {
                    library.Dispose();
                    return null;
                }
                library.AddTrack(track);
            }

            foreach (IMusicPlaylist list in importer.Playlists)
            {
                if (task.IsCancelRequested)
                {
                    library.Dispose();
                    return null;
                }
                MusicPlaylist p = library.AddPlaylist(list.Name, list.Id, list.IsEditable, list.IsAllMediaList) as MusicPlaylist;
                // The complete playlist already received every track in AddTrack, so its imported
                // id list is not replayed.
                if (p != library.CompletePlaylist)
                {
                    foreach (IntegerTrackId trackId in list.TrackIds)
                    {
                        if (task.IsCancelRequested)
                        {
                            library.Dispose();
                            return null;
                        }
                        // Imported track ids that were not added as tracks are skipped, so the
                        // Resolve call below cannot throw.
                        if (library._tracks.ContainsKey(trackId))
                        {
                            p.AddTrack(trackId, true);
                            library.Resolve(trackId);
                        }
                    }
                }
            }

            return library;
        }

        /// <summary>
        /// Order matters: each reference is replaced by id with the library's stored instance
        /// before the track is stored, so all tracks sharing an artist, album artist, genre or
        /// album point to one object. For example, two tracks whose artists are different objects
        /// with the same id both end up referencing whichever instance AddArtist stored first.
        /// </summary>
        private void AddTrack(MusicTrack track)
        {
            track.SetOwner(this);
            IntegerArtistId artistId;
            IMusicArtist artist = track.Artist;
            // Null or empty-named artists map to the unknown artist; on that path no track id is
            // added to the unknown artist's list, and the same holds for the unknown genre below.
            if (artist == null || string.IsNullOrEmpty(artist.Name))
            {
                artistId = _unknownArtist.Id;
            }
            else
            {
                AddArtist(artist, track);
                artistId = artist.Id;
            }
            track.Artist = _artists[artistId];

            IntegerArtistId albumArtistId;
            IMusicArtist albumArtist = track.AlbumArtist;
            if (albumArtist == null || string.IsNullOrEmpty(albumArtist.Name))
            {
                albumArtistId = _unknownArtist.Id;
            }
            else
            {
                AddAlbumArtist(albumArtist);
                albumArtistId = albumArtist.Id;
            }
            track.AlbumArtist = _albumArtists[albumArtistId];

            IntegerGenreId genreId;
            IMusicGenre genre = track.Genre;
            if (genre == null || string.IsNullOrEmpty(genre.Name))
            {
                genreId = _unknownGenre.Id;
            }
            else
            {
                AddGenre(genre, track);
                genreId = genre.Id;
            }
            track.Genre = _genres[genreId];

            IntegerAlbumId albumId;
            IMusicAlbum album = track.Album;
            // An album that already carries the unknown album's id is also routed to the sentinel,
            // so GenerateId is not called for it.
            if (album == null || string.IsNullOrEmpty(album.Name) || album.Id == _unknownAlbum.Id)
            {
                albumId = _unknownAlbum.Id;
            }
            else
            {
                // GenerateId runs before AddAlbum keys the album, so the dictionary key is
                // whatever Id it leaves on the album.
                album.GenerateId(track);
                AddAlbum(album);
                albumId = album.Id;
            }
            track.Album = _albums[albumId];

            // The album's art is replaced even when the album was already known, and the track's
            // artist id, possibly the unknown one, is added to the album.
            AddAlbumArt(albumId, track.AlbumArt);
            ((MusicAlbum) track.Album).AddArtist(artistId);

            // The track is keyed before it joins the complete playlist and its album; position -1
            // is passed to the complete playlist's AddTrack.
            _tracks[track.Id] = track;
            ((MusicPlaylist) CompletePlaylist).AddTrack(track.Id, -1, true);
            ((MusicAlbum) track.Album).AddTrack(track.Id);

            InvalidateSizeCache();
        }

        /// <summary>
        /// Ignores unknown ids, a different instance stored under the same id, and the complete
        /// playlist. Otherwise it removes the entry and decrements the reference count of every
        /// non-null item, each cast to MusicTrack.
        /// </summary>
        public void RemovePlaylist(IMusicPlaylist playlist)
        {
            Validate.ParamNotNull(playlist, "playlist");
            if (!_playlists.ContainsKey(playlist.Id) || _playlists[playlist.Id] != playlist || playlist == CompletePlaylist)
            {
                return;
            }

            _playlists.Remove(playlist.Id);

            foreach (MusicTrack track in playlist.Items)
            {
                if (track != null)
                {
                    RemoveReferenceToTrack(track.Id);
                }
            }

            InvalidateSizeCache();
        }

        /// <summary>
        /// Only ids already counted are touched, and the count never drops below zero; for example,
        /// a count of 1 removed twice ends at 0.
        /// </summary>
        private void RemoveReferenceToTrack(IntegerTrackId trackId)
        {
            if (_idRefCountMap.ContainsKey(trackId))
            {
                _idRefCountMap[trackId] = Math.Max(GetRefCount(trackId) - 1, 0);
            }
        }

        /// <summary>
        /// Throws for ids not in _tracks; Math.Max keeps a first reference at 1, so a missing entry
        /// (count 0) becomes 1.
        /// </summary>
        public void AddReferenceToTrack(IntegerTrackId trackId)
        {
            if (!_tracks.ContainsKey(trackId))
            {
                throw new ArgumentOutOfRangeException("trackId", "Attempted to refcount track that is not in the library");
            }
            _idRefCountMap[trackId] = Math.Max(GetRefCount(trackId) + 1, 1);
        }

        private int GetRefCount(IntegerTrackId trackId)
        {
            int val;
            if (_idRefCountMap.TryGetValue(trackId, out val))
            {
                return val;
            }
            return 0;
        }

        /// <summary>
        /// Starts at the current playlist count and steps by 100007 until an unused id is found.
        /// For example, with ids 0, 1 and 3 stored, the count is 3, id 3 is taken, so 100010 is
        /// returned.
        /// </summary>
        private IntegerPlaylistId GetNewPlaylistId()
        {
            long id = _playlists.Count;
            for (; _playlists.ContainsKey(new IntegerPlaylistId(id)); id = id + 100007)
            {
            }
            return new IntegerPlaylistId(id);
        }

        #region IMediaItemProvider Members

        /// <summary>
        /// Unlike GetTrackLists, each branch runs when T is the collection's interface or a type
        /// derived from it, and the branches are independent. A T deriving from several of these
        /// interfaces gets several collections in the order shown, while a base such as IMediaItem
        /// matches none and yields nothing.
        /// </summary>
        public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
        {
            if (typeof (IMusicTrack).IsAssignableFrom(typeof (T)))
            {
                foreach (var list in _tracks.Values)
                {
                    yield return (T) list;
                }
            }
            if (typeof (IMusicPlaylist).IsAssignableFrom(typeof (T)))
            {
                foreach (var list in _playlists.Values)
                {
                    yield return (T) list;
                }
            }
            if (typeof (IMusicArtist).IsAssignableFrom(typeof (T)))
            {
                foreach (var list in _artists.Values)
                {
                    yield return (T) list;
                }
            }
            if (typeof (IMusicGenre).IsAssignableFrom(typeof (T)))
            {
                foreach (var list in _genres.Values)
                {
                    yield return (T) list;
                }
            }
            if (typeof (IMusicAlbum).IsAssignableFrom(typeof (T)))
            {
                foreach (var list in _albums.Values)
                {
                    yield return (T) list;
                }
            }
        }

        public IEnumerable<IMediaItem> GetLeafMediaItems()
        {
            foreach (var track in _tracks.Values)
            {
                yield return track;
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the id and returns null for a null id, an unrecognised
        /// id type, or an id missing from the matching dictionary.
        /// </summary>
        public IMediaItem this[IMediaRef mediaItemId]
        {
            get
            {
                if (mediaItemId == null)
                {
                    return null;
                }
                var trackId = mediaItemId as IntegerTrackId;
                if (trackId != null)
                {
                    IMusicTrack track;
                    _tracks.TryGetValue(trackId, out track);
                    return track;
                }
                var playlistId = mediaItemId as IntegerPlaylistId;
                if (playlistId != null)
                {
                    IMusicPlaylist playlist;
                    _playlists.TryGetValue(playlistId, out playlist);
                    return playlist;
                }
                var artistId = mediaItemId as IntegerArtistId;
                if (artistId != null)
                {
                    IMusicArtist artist;
                    _artists.TryGetValue(artistId, out artist);
                    return artist;
                }
                var albumId = mediaItemId as IntegerAlbumId;
                if (albumId != null)
                {
                    IMusicAlbum album;
                    _albums.TryGetValue(albumId, out album);
                    return album;
                }
                var genreId = mediaItemId as IntegerGenreId;
                if (genreId != null)
                {
                    IMusicGenre genre;
                    _genres.TryGetValue(genreId, out genre);
                    return genre;
                }
                return null;
            }
        }

        public bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion

        #region IMediaItem Members

        IMediaRef IMediaItem.Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Location and Name throw on every read, so callers treating the library as an IMediaItem
        /// must not read them.
        /// </summary>
        public Torrora.Common.Filesystem.IFilePath Location
        {
            get
            {
                throw new InvalidOperationException("A library does not have a valid Location.");
            }
        }

        public string Name
        {
            get { throw new NotSupportedException("A library does not have a Name."); }
        }

        #endregion
    }
}
