/*
 * A named, file-less list of music tracks whose name can be changed only through the
 * IMusicPlaylist interface. It counts as the all-items provider purely by its current name.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Music
{
    public sealed class MusicPlaylist : MusicTrackList, IMusicPlaylist
    {
        private readonly bool _isEditable;

        private string _name;

        public MusicPlaylist(IMusicLibrary owner, IntegerPlaylistId id, string name, bool isEditable, bool isAllMusic) : base(owner, id)
        {
            Validate.ParamNotNullOrEmpty(name, "name");

            _name = name;
            _isEditable = isEditable;
            // The isAllMusic flag is stored separately and does not feed IsAllItemsProvider below.
            IsAllMediaList = isAllMusic;
        }

        public override bool IsAllItemsProvider
        {
            get
            {
                // Ordinal, case-sensitive comparison, so renaming a playlist to or from "Unknown"
                // flips this value.
                return string.Equals("Unknown", Name);
            }
        }

        public new IntegerPlaylistId Id
		{
			get
			{
                return (IntegerPlaylistId)base.Id;
			}
		}

        public bool IsEditable
        {
            get { return _isEditable; }
        }

        /// <summary>
        /// Explicit implementation: renaming requires an IMusicPlaylist reference, and the setter
        /// accepts null, which the Name getter below reports as an empty string.
        /// </summary>
        string IMusicPlaylist.Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override IFilePath Location
        {
            get { return null; }
        }

        public override string Name
        {
            get { return _name ?? String.Empty; }
        }
    }
}
