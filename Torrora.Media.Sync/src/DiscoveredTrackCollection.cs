/*
 * Wraps a List of discovered tracks behind IList and forwards every member to it, except that Add
 * skips items already present. TrackMoved records a track in the attached playlist and flags the
 * track as moved.
 */
namespace Torrora.Media.Sync
{
	#region Usings

	using System.Collections;
	using System.Collections.Generic;

	using Torrora.Media.Source.Music;
	using Torrora.Media.Music;

	#endregion


	/// <summary>
	/// List of discovered tracks that drops duplicates by track id on Add, although Insert and the
	/// indexer do not check. TrackMoved requires Playlist to be set.
	/// </summary>
	public class DiscoveredTrackCollection : IList<DiscoveredTrack>
	{
		#region Fields

		/// <summary>
		/// Always a List created by the constructor, so IsReadOnly reports false.
		/// </summary>
		readonly IList<DiscoveredTrack> _discoveredTracks;
		#endregion

		#region Constructors

		public DiscoveredTrackCollection()
		{
			this._discoveredTracks = new List<DiscoveredTrack>();
		}

		#endregion

		#region Properties

		public MusicPlaylist Playlist
		{
			get;
			set;
		}

		#endregion

		#region Methods

		public void TrackMoved(DiscoveredTrack track)
		{
			// The playlist add runs before the flag is set, so if Playlist is null the call throws
			// and the track stays unmarked.
			Playlist.AddTrack(track.TrackId, true);
			track.Moved = true;
		}

		#endregion

		#region IList<DiscoveredTrack> Members

		public IEnumerator<DiscoveredTrack> GetEnumerator()
		{
			return this._discoveredTracks.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this._discoveredTracks.GetEnumerator();
		}

		public void Add(DiscoveredTrack item)
		{
			// Contains uses the element type's equality and scans the whole list, so each Add
			// costs a linear search.
			if (!this._discoveredTracks.Contains(item))
			{
				this._discoveredTracks.Add(item);
			}
		}

		public void Clear()
		{
			this._discoveredTracks.Clear();
		}

		public bool Contains(DiscoveredTrack item)
		{
			return this._discoveredTracks.Contains(item);
		}

		public void CopyTo(DiscoveredTrack[] array, int arrayIndex)
		{
			this._discoveredTracks.CopyTo(array, arrayIndex);
		}

		public bool Remove(DiscoveredTrack item)
		{
			return this._discoveredTracks.Remove(item);
		}

		public int Count
		{
			get
			{
				return this._discoveredTracks.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return this._discoveredTracks.IsReadOnly;
			}
		}

		public int IndexOf(DiscoveredTrack item)
		{
			return this._discoveredTracks.IndexOf(item);
		}

		public void Insert(int index, DiscoveredTrack item)
		{
			this._discoveredTracks.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			this._discoveredTracks.RemoveAt(index);
		}

		public DiscoveredTrack this[int index]
		{
			get
			{
				return this._discoveredTracks[index];
			}

			set
			{
				this._discoveredTracks[index] = value;
			}
		}

		#endregion
	}
}
