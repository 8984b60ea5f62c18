/*
 * Models an album as a track list whose identity comes from the album name plus an artist key
 * chosen from a track's tags. The library calls GenerateId with a track to pick that key, and
 * calls AddArtist and AddTrack to fill the album. Each added track may supply the album art once
 * an owner is set. Compilation status comes from tags, and is also inferred once more than one
 * artist is associated; it decides whether the shown artist is a single name or the
 * various-artists text.
 */
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Resources;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// Album in a music library.
    /// </summary>
    internal sealed class MusicAlbum : MusicTrackList, IMusicAlbum
    {
        private readonly string _albumName;
        /// <summary>
        /// Used as a set of associated artist ids; the values are always null.
        /// </summary>
        private readonly Dictionary<IntegerArtistId, object> _artists;
        /// <summary>
        /// Null until set, and IsCompilation reads null as false.
        /// </summary>
        private bool? _isCompilation;

        /// <summary>
        /// Artist part of the album id key; set from the preferred artist and replaced by
        /// GenerateId.
        /// </summary>
        private string _artistNameForIdGeneration;
        /// <summary>
        /// Cache for ArtistName; nothing in this class clears it once it is set.
        /// </summary>
        private string _artistName;

        internal MusicAlbum(string albumName, string preferredArtist)
            : this(albumName, preferredArtist, null)
        {
        }

        internal MusicAlbum(string albumName, string preferredArtist, IMusicLibrary library)
            : this(albumName, preferredArtist, new IntegerAlbumId(albumName, preferredArtist), library)
        {
        }

        internal MusicAlbum(string albumName, string preferredArtist, IntegerAlbumId id, IMusicLibrary library)
            : base(library, id)
        {
            _albumName = albumName;
            // A null preferred artist leaves the key null until GenerateId runs.
            if (preferredArtist != null) { _artistNameForIdGeneration = preferredArtist; }
            _artists = new Dictionary<IntegerArtistId, object>();
        }

        public override string FilterText
        {
            get
            {
                // Multi-artist compilations show the localized various-artists text instead of one
                // artist.
                string name = IsMultiArtistCompilation ?
                    Language.___VariousArtists :
                    ArtistName;

                // With no known artist the filter text is empty; otherwise the artist and the
                // album name are passed to the display format in that order.
                return string.IsNullOrEmpty(name) ? string.Empty :
                    string.Format(Language.___AlbumArtistDisplayFormat, name, Name);
            }
        }

        public IFilePath ArtFilePath { get; private set; }

        #region IMusicAlbum Members

        public new IntegerAlbumId Id
        {
            // Null if the base id is not an IntegerAlbumId.
            get { return base.Id as IntegerAlbumId; }
        }

        private bool IsCompilation
        {
            get
            {
                // An album named "Unknown" is never a compilation, whatever its artists or flag.
                if (_albumName == "Unknown")
                {
                    return false;
                }

                // More than one associated artist sets the flag to true and leaves it set, so
                // later reads stay true.
                if (_artists.Count > 1)
                {
                    _isCompilation = true;
                }
                return _isCompilation ?? false;
            }

            set
            {
                _isCompilation = value;
            }
        }

        #endregion IMusicAlbum Members

        #region Artist Info

        /// <summary>
        /// Whether this album is a compilation album with multiple artists.
        /// </summary>
        public bool IsMultiArtistCompilation
        {
            // Needs both the flag and more than one artist, so an album flagged by tags with a
            // single associated artist is not multi-artist.
            get { return IsCompilation && _artists.Count > 1; }
        }

        public string ArtistName
        {
            get { return _artistName ?? (_artistName = GetArtistName()); }
        }

        private string GetArtistName()
        {
            string commonArtistName = null;

            // Tracks are read in list order, and the first track with a useful album artist wins.
            // Otherwise a non-compilation uses the first track's own artist. A compilation whose
            // track artists all match yields that shared name, and any differing artist yields the
            // various-artists text, e.g. artists A, A, B. An empty album yields null.
            foreach (var track in Items)
            {
                if (HasUsefulTrackAlbumArtist(track.AlbumArtist, false))
                {
                    return track.AlbumArtist.Name;
                }

                if (!IsCompilation)
                {
                    return track.Artist.Name;
                }

                if (commonArtistName == null)
                {
                    commonArtistName = track.Artist.Name;
                }

                if (commonArtistName != track.Artist.Name)
                {
                    return LocalizedResources.Instance.Strings.VariousArtists;
                }
            }

            return commonArtistName;
        }

        #endregion

        #region Id Generation

        private void SetArtistNameForIdGeneration(IMusicTrack track)
        {
            // Priority: a real album artist, then the compilation flag, then an "Unknown" album
            // artist, then the track artist. A compilation track with a real album artist takes
            // that name and does not set the flag.
            if (HasUsefulTrackAlbumArtist(track.AlbumArtist, false))
            {
                _artistNameForIdGeneration = track.AlbumArtist.Name;
            }
            else if (track.IsPartOfCompilation)
            {
                IsCompilation = true;
                // Compilation tracks with this album name all share one fixed artist key, so they
                // map to the same album id whatever their track artists.
                _artistNameForIdGeneration = "{22D46451-DE9B-483f-8B71-BCB76A2EB410}";
            }
            else if (HasUsefulTrackAlbumArtist(track.AlbumArtist, true))
            {
                _artistNameForIdGeneration = track.AlbumArtist.Name;
            }
            else
            {
                _artistNameForIdGeneration = track.Artist.Name;
            }
        }

        private bool HasUsefulTrackAlbumArtist(IMusicArtist trackAlbumArtist, bool allowUnknownAlbumArtist)
        {
            // Rejects null artists and empty names; "Unknown" in any letter case is rejected
            // unless allowUnknownAlbumArtist is true.
            return trackAlbumArtist != null &&
                !string.IsNullOrEmpty(trackAlbumArtist.Name) &&
                   (allowUnknownAlbumArtist || string.Compare(trackAlbumArtist.Name, "Unknown", true) != 0);
        }

        /// <summary>
        /// THIS SHOULD ONLY CALLED BY MusicLibrary.
        /// </summary>
        public void GenerateId(IMusicTrack track)
        {
            SetArtistNameForIdGeneration(track);
            // Replaces the id held by the base class, e.g. album "Hits" whose track has album
            // artist "Band" gets an id built from "Hits" and "Band".
            _id = new IntegerAlbumId(Name, _artistNameForIdGeneration);
        }

        #endregion Id Generation

        #region Album Artists

        /// <summary>
        /// Associates an artist with this album.
        /// </summary>
        internal void AddArtist(IntegerArtistId artistId)
        {
            // Null and already associated ids are ignored, so the count grows only with distinct
            // artists.
            if (artistId != null && !_artists.ContainsKey(artistId))
            {
                _artists[artistId] = null;
            }
        }

        internal void AddTrack(IntegerTrackId trackId)
        {
            Validate.ParamNotNull(trackId, "trackId");

            // The base skips an id already in the list; the art search then covers the new track
            // too.
            AddTrack(trackId: trackId, guaranteedUnique: false);
            UpdateAlbumArt();
        }

        public new IMediaItem this[IMediaRef mediaItemId]
        {
            get
            {
                var artistId = mediaItemId as IntegerArtistId;
                var trackId = mediaItemId as IntegerTrackId;
                if (artistId != null)
                {
                    // An artist id resolves through the owner only if it is associated with this
                    // album.
                    if (!_artists.ContainsKey(artistId)) { return null; }
                }
                else if (trackId != null)
                {
                    // Track ids go through the base indexer, which resolves them through the
                    // owner.
                    return base[trackId];
                }
                else
                {
                    return null;
                }

                return Owner[mediaItemId];
            }
        }

        public override bool IsAllItemsProvider
        {
            get { return false; }
        }

        #endregion Album Artists

        #region MusicTrackList Members

        public override IFilePath Location
        {
            get { return null; }
        }

        public override string Name
        {
            get { return _albumName; }
        }

        protected override void OnOwnerChanged()
        {
            // Cleared first because UpdateAlbumArt returns early while a path is set.
            ArtFilePath = null;

            UpdateAlbumArt();
        }

        private void UpdateAlbumArt()
        {
            // There's no reason to update the art unless the owner has been identified and
            // no art has been found yet.
            if (Owner == null || ArtFilePath != null) { return; }

            // Takes the first track in list order that asks for a copy and has an art path; if
            // none does, the path stays null and a later AddTrack or owner change tries again.
            foreach (IMusicTrack track in Items)
            {
                // Only use the track if it wants a copy of the art.
                if (track.CopyAlbumArt && track.ArtFilePath != null)
                {
                    ArtFilePath = track.ArtFilePath;
                    break;
                }
            }
        }

        #endregion MusicTrackList Members
    }
}
