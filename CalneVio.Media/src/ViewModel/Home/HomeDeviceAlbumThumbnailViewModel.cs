/*
 * Album thumbnail that shows a bitmap already supplied by the caller, with MediaItemPath left
 * empty.
 */
using Torrora.Media.Music;

namespace CalneVio.Media.ViewModel.Home
{
	public class HomeDeviceAlbumThumbnailViewModel : HomeAlbumThumbnailViewModel
	{
		internal HomeDeviceAlbumThumbnailViewModel(IMusicAlbum musicAlbum, System.Windows.Media.Imaging.BitmapSource thumbnail, long ticks, uint pin)
			: base(musicAlbum, ticks, pin)
		{
			MediaItemPath = string.Empty;
			SetThumbnail(thumbnail);
		}
	}
}
