/*
 * Pairs a track id with the path the track has now and the path assigned to it, and adds a
 * settable Moved flag. Equality, hashing and ToString all depend only on the track id.
 */
namespace Torrora.Media.Sync
{
	#region Usings

	using Torrora.Common.Filesystem;
	using Torrora.Common.Utilities;
	using Torrora.Media.Music;

	#endregion


	public sealed class DiscoveredTrack
	{
		readonly IFilePath _assignedPath;
		readonly IFilePath _existingPath;
		readonly IntegerTrackId _trackId;


		public DiscoveredTrack(IFilePath existingPath, IntegerTrackId trackId, IFilePath assignedPath)
		{
			_existingPath = existingPath;
			_trackId = trackId;
			_assignedPath = assignedPath;
			// A track starts as not moved. Moved is the only state that can change after
			// construction.
			Moved = false;
		}

		public IFilePath AssignedPath
		{
			get
			{
				return _assignedPath;
			}
		}

		public IntegerTrackId TrackId
		{
			get
			{
				return _trackId;
			}
		}

		public IFilePath ExistingPath
		{
			get
			{
				return _existingPath;
			}
		}

		public bool Moved
		{
			get;
			set;
		}


		#region Overrides

		public override string ToString()
		{
			return TrackId.ToString();
		}

		/// <summary>
		/// Two instances with the same track id are equal even when their paths or Moved flags
		/// differ, which matches GetHashCode using only the id.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is DiscoveredTrack
			       && this._trackId.Equals((obj as DiscoveredTrack)._trackId);
		}

		public override int GetHashCode()
		{
			return TrackId.GetHashCode();
		}

		#endregion
	}
}
