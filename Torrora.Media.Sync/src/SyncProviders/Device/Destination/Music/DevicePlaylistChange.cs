/*
 * Immutable record of one playlist edit: its index, an add flag and a track id, plus two flags,
 * Applied and Retain, that callers can change after construction.
 */
using System;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination.Music
{
	public class DevicePlaylistChange
	{
		#region Fields

		private readonly int _index;
		private readonly bool _changeAdd;
		private readonly long _trackId;

		#endregion

		#region Constructors and Destructor

		public DevicePlaylistChange(int index, bool changeAdd, long trackId, bool changeApplied)
		{
			_index = index;
			_changeAdd = changeAdd;
			_trackId = trackId;
			Applied = changeApplied;
			// Every new change starts retained; only Applied comes from the caller.
			Retain = true;
		}

		#endregion

		#region Properties

		public int Index { get { return _index; } }
		public bool ChangeAdd { get { return _changeAdd; } }
		public long TrackId { get { return _trackId; } }
		public bool Retain { get; set; }
		public bool Applied { get; set; }

		#endregion
	}
}
