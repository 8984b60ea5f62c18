/*
 * Thumbnail view model for one music album, typed as MediaType.Album, keyed by the album's id, and
 * keeping the album in MusicAlbum.
 */
using Torrora.Media;
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Home
{
	public class HomeAlbumThumbnailViewModel : HomeItemThumbnailViewModel
	{
		internal HomeAlbumThumbnailViewModel(IMusicAlbum musicAlbum, long ticks, uint pin)
			: base(MediaType.Album, musicAlbum.Id, ticks, pin)
		{
			MusicAlbum = musicAlbum;
		}

		internal IMusicAlbum MusicAlbum { get; private set; }
	}
}
