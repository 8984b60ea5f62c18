/*
 * Builds a music playlist from track ids alone, then can be frozen. A private state records
 * whether an id has been set and whether the builder is frozen: setting Id moves it to Editable,
 * Freeze moves it to Frozen or FrozenNoId, and from then on the Id and Name setters and AddTrack
 * throw. Members that need resolved tracks, items or a location throw InvalidOperationException,
 * since the builder holds only ids. The copy constructor turns any IMusicPlaylist into an editable
 * builder carrying that playlist's id, name, flags and track ids.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;

namespace Torrora.Media.Music
{
	public class PlaylistBuilder : IMusicPlaylist
	{
		/// <summary>
		/// The values are not in lifecycle order; EditableNoId is 0, so a new builder starts in it
		/// without any assignment.
		/// </summary>
		private enum State
		{
			EditableNoId = 0,
			Editable = 1,
			Frozen = 2,
			FrozenNoId = 3,
		}

		private IntegerPlaylistId _id;
		private string _name;
		private State _state;
		private IList<IntegerTrackId> _trackIds;
		/// <summary>
		/// Kept apart from _state: Freeze never changes this flag and ValidateEditable does not
		/// read it.
		/// </summary>
		private bool _isEditable;

		public PlaylistBuilder()
		{
			_trackIds = new List<IntegerTrackId>();
			// Id 0 is stored, but the state stays EditableNoId, so HasId is false and reading Id
			// throws until Id is assigned.
			_id = new IntegerPlaylistId(0);
		}

		public PlaylistBuilder(IMusicPlaylist playlist)
		{
			// Reading playlist.Id throws if the source is a builder without an id; the setter then
			// moves this builder to Editable, even when the source was frozen.
			Id = playlist.Id;
			Name = playlist.Name;
			IsEditable = playlist.IsEditable;
			IsAllMediaList = playlist.IsAllMediaList;
			_trackIds = new List<IntegerTrackId>();

			foreach (var id in playlist.TrackIds)
			{
				_trackIds.Add(id);
			}
		}

		public bool HasId { get { return _state == State.Editable || _state == State.Frozen; } }

		public bool IsFrozen { get { return _state == State.Frozen || _state == State.FrozenNoId; } }

		public int TrackCount { get { return _trackIds.Count; } }

		public IntegerPlaylistId Id
		{
			// Goes through the explicit IMediaItem.Id, which throws InvalidOperationException
			// unless HasId, and casts the result back.
			get { return (IntegerPlaylistId)((IMediaItem)this).Id; }
			set
			{
				ValidateEditable();
				_id = value;
				_state = State.Editable;
			}
		}

		public IList<IntegerTrackId> TrackIds { get { return new ReadOnlyList<IntegerTrackId>(_trackIds); } }

		public bool IsSupported
		{
			get { throw new InvalidOperationException(); }
			set { throw new InvalidOperationException(); }
		}

		public bool IsEditable
		{
			get { return _isEditable; }
			set { _isEditable = value; }
		}

		public int Count { get { return _trackIds.Count; } }

		public IEnumerable<IMusicTrack> Items { get { throw new InvalidOperationException(); } }

		public bool IsAllItemsProvider { get { throw new InvalidOperationException(); } }

		public void AddTrack(IntegerTrackId trackIndex, bool allowDuplicates = false)
		{
			ValidateEditable();
			// An id already in the list is skipped unless allowDuplicates is true; the check is a
			// linear List.Contains scan.
			if (allowDuplicates || !_trackIds.Contains(trackIndex))
			{
				_trackIds.Add(trackIndex);
			}
		}

		private void ValidateEditable()
		{
			if (IsFrozen)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Requires a non-empty name, and since the Name setter turns null into an empty string, a
		/// builder whose name was never set or was set to null cannot be frozen; freezing an
		/// already frozen builder does nothing.
		/// </summary>
		public void Freeze()
		{
			if (string.IsNullOrEmpty(_name))
			{
				throw new InvalidOperationException();
			}

			// Freezing keeps whether an id exists: EditableNoId becomes FrozenNoId and Editable
			// becomes Frozen, and a builder frozen without an id can never gain one, because the
			// Id setter then throws.
			if (_state == State.EditableNoId)
			{
				_state = State.FrozenNoId;
			}
			else if (_state == State.Editable)
			{
				_state = State.Frozen;
			}
			else if (!IsFrozen)
			{
				throw new NotImplementedException();
			}
		}

		public IEnumerable<T> GetMediaItems<T>() where T : class, IMediaItem
		{
			throw new InvalidOperationException();
		}

		public IEnumerable<IDiscreteMediaItem> GetLeafMediaItems()
		{
			throw new InvalidOperationException();
		}

		IMediaRef IMediaItem.Id
		{
			get
			{
				if (!HasId) throw new InvalidOperationException();
				return _id;
			}
		}

		public IEnumerable<string> FileTypes { get { throw new NotImplementedException(); } }

		public ILocation Location { get { throw new InvalidOperationException(); } }

		public string Name
		{
			get { return _name; }
			set
			{
				ValidateEditable();
				if (value == null) value = string.Empty;
				_name = value;
			}
		}

		public string FilterText { get { return Name; } }
		public bool IsAllMediaList { get; set; }
		public bool IsVirtual { get { return IsAllMediaList; } }
		public IList<IMusicTrack> Tracks { get { throw new InvalidOperationException(); } }
		public DateTime LastModified { get; set; }
		// As MusicPlaylist's signature.
		public IMatchSignature MatchSignature { get { return new PlaylistMatchSignature(IsAllMediaList ? "AllMusicPlaylist" : Name.ToLowerInvariant()); } }
		/// <summary>
		/// An IMediaRef that is not an IntegerTrackId becomes null under as and is not found unless
		/// null was stored.
		/// </summary>
		public bool ContainsKey(IMediaRef mediaItemId) { return _trackIds.Contains(mediaItemId as IntegerTrackId); }

		IMediaItem IMediaItemProvider.this[IMediaRef mediaItemId] { get { throw new InvalidOperationException(); } }

		public IMusicTrack this[IMediaRef mediaItemId] { get { throw new InvalidOperationException(); } }
	}
}
