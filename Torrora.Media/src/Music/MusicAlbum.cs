/*
 * Groups music tracks into an album and derives the album's display artist, compilation status,
 * cover art and identity from those tracks. AddTrack links each track back to the album, records
 * its artist in a distinct set and picks up cover art. That artist set drives IsCompilation, which
 * ArtistName, FilterText and IsMultiArtistCompilation read. GenerateId rebuilds the id from the
 * name and an artist chosen per track, and the match signature pairs the lowercased name and
 * artist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Resources;
using CalneVio.Common.Resources;
using CalneVio.Services.Interfaces.Constants;
using CalneVio.Services.Interfaces.Device;
using CalneVio.Services.Interfaces.Network;

namespace Torrora.Media.Music
{
    public class MusicAlbum : MusicTrackList, IMusicAlbum, ISupportsShowInExplorer
    {
        /// <summary>
        /// Distinct artists of the tracks passed to AddTrack; two or more of them mark the album as
        /// a compilation.
        /// </summary>
        private readonly HashSet<IMusicArtist> _artists;

        private string _albumName;
        private string _artistName;
        /// <summary>
        /// Artist part of the album id; without a preferred artist it stays null until GenerateId
        /// fills it from a track.
        /// </summary>
        private string _artistNameForIdGeneration;
        private bool? _isCompilation;

        public MusicAlbum(string albumName, string preferredArtist)
            : this(albumName, preferredArtist, new IntegerAlbumId(albumName, preferredArtist))
        {
        }

        // The media sources' (Torrora.Media.Source) forms: an album without a preferred artist, and one naming the owning
        // library (they pass none).
        public MusicAlbum(string albumName) : this(albumName, null) { }
        public MusicAlbum(string albumName, string preferredArtist, IntegerAlbumId id, IMusicLibrary library) : this(albumName, preferredArtist, id) { }

        public MusicAlbum(string albumName, string preferredArtist, IntegerAlbumId id) : base(id)
        {
            _albumName = albumName;
            if (preferredArtist != null)
            {
                _artistNameForIdGeneration = preferredArtist;
            }
            
            _artists = new HashSet<IMusicArtist>();
        }

        #region Properties

        /// <summary>
        /// An album named Unknown is never a compilation. Otherwise more than one distinct artist
        /// sets the flag to true on every read, overriding any false from the setter; a single
        /// artist falls back to the stored value, or false.
        /// </summary>
        private bool IsCompilation
        {
            get
            {
                if (_albumName == @"Unknown")
                {
                    return false;
                }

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

        public override string FilterText
        {
            get
            {
                // A multi-artist compilation shows the various-artists text instead of an artist;
                // e.g. "The Ravens" and "Blue Sky" fill the display format, while no artist gives
                // empty text.
                var artistName = IsMultiArtistCompilation ? Language.___VariousArtists : ArtistName;
                return string.IsNullOrEmpty(artistName) ? string.Empty : string.Format(Language.___AlbumArtistDisplayFormat, artistName, Name);
            }
        }

        public IFilePath ArtFilePath { get; private set; }

        public IntegerAlbumId Id
        {
            get { return base.Id as IntegerAlbumId; }
        }

        public bool IsMultiArtistCompilation
        {
            get
            {
                // Needs both the flag and at least two artists, so a compilation flagged from a
                // single track counts only once a second artist is added.
                return IsCompilation && _artists.Count > 1;
            }
        }

        public bool SuppressIdGeneration { get; set; }

        public string ArtistName
        {
            // Worked out on first read and kept; a null result is recomputed next time, but a
            // found name is not refreshed as more tracks arrive.
            get { return _artistName ?? (_artistName = GetArtistName()); }
        }

        /// <summary>
        /// Replaces the id using the current name and an artist taken from this track, so the last
        /// track passed in decides it; skipped while SuppressIdGeneration is set.
        /// </summary>
        public void GenerateId(IMusicTrack track)
        {
            if (!SuppressIdGeneration)
            {
                SetArtistNameForIdGeneration(track);

                _id = new IntegerAlbumId(Name, _artistNameForIdGeneration);
            }
        }

        #endregion

        public override ILocation Location => null;

        public override string Name { get { return _albumName; } set { _albumName = value; } }

        /// <summary>
        /// Generates a match signature for this instance, used to compare to other instances.
        /// </summary>
        /// <returns>Returns the match signature.</returns>
        protected override MatchSignature GenerateMatchSignature()
        {
            // "Blue Sky" by "The Ravens" gives "blue sky__the ravens", so case differences still
            // match.
            var sig = ArtistName != null ? $"{Name.ToLowerInvariant()}__{ArtistName.ToLowerInvariant()}" : Name.ToLowerInvariant();
            return new MusicAlbumMatchSignature(sig);
        }

        /// <summary>
        /// Walks tracks in order: a usable album artist wins at once, and on a non-compilation the
        /// first track's artist is used. For a compilation, the first artist is kept until a
        /// different one appears, which returns the various-artists text; no tracks gives null.
        /// </summary>
        private string GetArtistName()
        {
            string miscCompilationName = null;

            foreach (var track in Items)
            {
                if (HasUsefulTrackAlbumArtist(track.AlbumArtist))
                {
                    return track.AlbumArtist.Name;
                }

                if (!IsCompilation)
                {
                    return track.Artist.Name;
                }

                if (miscCompilationName == null)
                {
                    miscCompilationName = track.Artist.Name;
                }

                if (miscCompilationName != track.Artist.Name)
                {
                    return LocalizedResources.Instance.Strings.VariousArtists;
                }
            }

            return miscCompilationName;
        }

        private void SetArtistNameForIdGeneration(IMusicTrack track)
        {
            if (HasUsefulTrackAlbumArtist(track.AlbumArtist))
            {
                _artistNameForIdGeneration = track.AlbumArtist.Name;
            }
            else if (track.IsPartOfCompilation)
            {
                IsCompilation = true;
                // A fixed string replaces the artist, so compilation tracks with the same album
                // name yield the same id whatever their own artist.
                _artistNameForIdGeneration = "{22D46451-DE9B-483f-8B71-BCB76A2EB410}";
            }
            else
            {
                _artistNameForIdGeneration = track.Artist.Name;
            }
        }

        private bool HasUsefulTrackAlbumArtist(IMusicArtist trackAlbumArtist)
        {
            // Null, empty and "Unknown" in any letter case do not count.
            return trackAlbumArtist != null && !string.IsNullOrEmpty(trackAlbumArtist.Name) && String.Compare(trackAlbumArtist.Name, "Unknown", true) != 0;
        }

        public void AddTrack(MusicTrack track)
        {
            Validate.ParamNotNull(track, "track");
            track.Album = this;
            AddTrack(track, false);
            _artists.Add(track.Artist);
            UpdateAlbumArt();
        }

        /// <summary>
        /// A path once set is kept; otherwise the first track allowing art copying that has an art
        /// path supplies it.
        /// </summary>
        private void UpdateAlbumArt()
        {
            if (ArtFilePath != null)
            {
                return;
            }

            foreach (var track in this.Items)
            {
                if (track.CopyAlbumArt && track.ArtFilePath != null)
                {
                    ArtFilePath = track.ArtFilePath;
                    break;
                }
            }
        }

        public IFullPath ShowInExplorerFullPath
        {
            get
            {
                // Null when the album has no tracks or the first track has no path.
                var firstTrackFilePath = Items.Select(item => item.FilePath).FirstOrDefault();
                return firstTrackFilePath?.Parent;
            }
        }
    }
}
