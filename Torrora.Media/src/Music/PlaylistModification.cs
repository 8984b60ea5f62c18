/*
 * Carries one playlist edit as plain data: target id and name, track ids to append and prepend,
 * and positions to delete. The lists are created once and returned by reference, so callers fill
 * them in place.
 */
using System.Collections.Generic;

namespace Torrora.Media.Music
{
	public class PlaylistModification
	{
		private readonly List<IntegerTrackId> _appendedTrackIds = new List<IntegerTrackId>();
		private readonly List<IntegerTrackId> _prependedTrackIds = new List<IntegerTrackId>();
		private readonly List<int> _indicesToDelete = new List<int>();

		public IntegerPlaylistId PlaylistId { get; set; }
		public string PlaylistName { get; set; }
		public int? FirstAppendedTrackIndex { get; set; }

		public List<IntegerTrackId> AppendedTrackIds
		{
			get { return _appendedTrackIds; }
		}

		public List<IntegerTrackId> PrependedTrackIds
		{
			get { return _prependedTrackIds; }
		}

		public List<int> IndicesToDelete
		{
			get { return _indicesToDelete; }
		}
	}
}
