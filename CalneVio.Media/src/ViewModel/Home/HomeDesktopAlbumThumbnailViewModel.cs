/*
 * Album thumbnail whose image is read from the track's album-art file on disk during construction.
 * GetPictureThumbnail decodes the file with System.Drawing, reformats it through
 * ThumbnailCacheUtilities, and wraps the stream in a frozen WPF BitmapImage. Any exception yields
 * null, which leaves the tile without an image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.ViewModel.Home
{
	public class HomeDesktopAlbumThumbnailViewModel : HomeAlbumThumbnailViewModel
	{
		internal HomeDesktopAlbumThumbnailViewModel(IMusicTrack musicTrack, long ticks, uint pin)
			: base(musicTrack.Album, ticks, pin)
		{
			MediaItemPath = string.Empty;
			SetThumbnail(GetPictureThumbnail(musicTrack.ArtFilePath));
		}

		internal BitmapSource GetPictureThumbnail(IFilePath filePath)
		{
			try
			{
				using (var image = new Bitmap(filePath.NativePath))
				{
					var imageStream = ThumbnailCacheUtilities.GetFormattedThumbnail(image);

					var imageSource = new BitmapImage();
					imageSource.BeginInit();
					imageSource.StreamSource = imageStream;
					// OnLoad decodes the whole stream during EndInit, so the image no longer needs
					// the stream afterwards. Freeze lets SetThumbnail hand it to the dispatcher
					// thread.
					imageSource.CacheOption = BitmapCacheOption.OnLoad;
					imageSource.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
					imageSource.EndInit();
					imageSource.Freeze();

					return imageSource;
				}
			}
			catch (Exception)
			{
				// if artwork can't be loaded, return null
				return null;
			}
		}
	}
}
