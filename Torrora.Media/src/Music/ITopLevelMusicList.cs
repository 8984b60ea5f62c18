namespace Torrora.Media.Music
{
	/// <summary>
	/// One of the library's virtual top-level lists (all music, artists, albums, genres, playlists).
	/// </summary>
	public interface ITopLevelMusicList : IMediaItemList<IMusicTrack>
	{
	}
}
