/*
 * Represents a music playlist as a track list with a name, an editable flag, a last-modified time
 * and an optional file location. Tracks can be added directly. When the playlist was built with an
 * owner library, they can also be added by track id, resolved through that library. The file
 * location stays null until GenerateLocation is called. Matching against other playlists uses a
 * signature built from the lower-cased name, or a fixed text for the all-music list.
 */
using Torrora.Common.Filesystem.StreamBuilders;

namespace Torrora.Media.Music
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using Torrora.Media.Library;


    public class MusicPlaylist : MusicTrackList, IMusicPlaylist
    {
        private bool _isEditable;
        private string _name;
        protected ILocation _fileLocation;

        public MusicPlaylist(IntegerPlaylistId id, string name, bool isEditable)
            : base(id)
        {
            Validate.ParamNotNullOrEmpty(name, "name");
            _name = name;
            _isEditable = isEditable;
        }

        /// <summary>
        /// Leaves the name and owner null, so Name reads as an empty string and adding a track by
        /// id does nothing.
        /// </summary>
        public MusicPlaylist()
        {
        }

        // The media sync engine (Torrora.Media.Sync) builds playlists of a library's tracks by track id.
        private readonly IMusicLibrary _owner;

        public MusicPlaylist(IMusicLibrary owner, IntegerPlaylistId id, string name, bool isEditable, bool isAllMusic)
            : this(id, name, isEditable)
        {
            _owner = owner;
            IsAllMediaList = isAllMusic;
        }

        /// <summary>Adds the owner library's track with the id; an id the library does not know is skipped.</summary>
        public void AddTrack(IntegerTrackId trackId, bool addIfAlreadyInPlaylist)
        {
            IMusicTrack track;
            // Also does nothing when the playlist was built without an owner library.
            if (_owner != null && _owner.TryResolve(trackId, out track))
            {
                AddTrack(track, addIfAlreadyInPlaylist);
            }
        }

        /// <summary>Only a playlist named exactly "Unknown" is the all-items provider.</summary>
        public override bool IsAllItemsProvider
        {
            get { return string.Equals("Unknown", Name); }
        }

        public IntegerPlaylistId Id
        {
            get
            {
                // Exposes the base id as an IntegerPlaylistId by casting it; the setter stores the
                // value through the base property.
                return (IntegerPlaylistId)base.Id;
            }
            set
            {
                base.Id = value;
            }
        }

        public IList<IntegerTrackId> TrackIds
        {
            // Builds a new list on every read, so changing the returned list does not change the
            // playlist.
            get { return Tracks.Select(track => track.Id).ToList(); }
        }

        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                _isEditable = value;
            }
        }

        string IMusicPlaylist.Name
        {
            get
            {
                // This explicit interface getter returns the raw field, which can be null, unlike
                // the public Name, which maps null to an empty string.
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public void SetLastModified(DateTime dateTime)
        {
            LastModified = dateTime;
        }

        public DateTime LastModified { get; set; }

        public override ILocation Location
        {
            // Null until GenerateLocation has run.
            get { return _fileLocation; }
        }

        public void GenerateLocation()
        {
            _fileLocation = this.GeneratePlaylistLocation();
        }

        public override string Name
        {
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        protected override MatchSignature GenerateMatchSignature()
        {
            // Lower-casing makes names that differ only in case produce the same signature; for
            // example, "Road" and "ROAD" both give "road". The all-music list always uses one
            // fixed text, whatever its name.
            string signatureText = IsAllMediaList ? "AllMusicPlaylist" : Name.ToLowerInvariant();
            return new PlaylistMatchSignature(signatureText);
        }
       
    }
}
