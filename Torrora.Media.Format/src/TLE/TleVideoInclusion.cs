namespace Torrora.Media.Format.TLE {

	/// <summary>
	/// All is 0, so a field of this type that is never assigned means all videos.
	/// </summary>
	public enum TleVideoInclusion {
		All,
		PlaylistVideosOnly,
		// Names the media sync engine (Torrora.Media.Sync) uses.
		InternalUseOnly, TrackedOutVideos
	}
}
