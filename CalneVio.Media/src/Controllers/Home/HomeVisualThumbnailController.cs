/*
 * Loads the cached thumbnail for one media item into a home thumbnail view model, waiting on the
 * cache's update event when the bitmap is not ready yet. AccessThumbnail either sets the bitmap at
 * once or subscribes and queues a load. OnThumbnailUpdated finishes the job and unsubscribes, and
 * Dispose removes any handler still attached.
 */
using System;
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel;
using Torrora.Media;
using System.Windows.Media.Imaging;

namespace CalneVio.Media.Controllers.Home
{
	/// <summary>
	/// A visual controller that is used with the Home Thumbnail
	/// view models.
	/// </summary>
	public class HomeVisualThumbnailController : ControllerBase
	{
		public HomeVisualThumbnailController(HomeItemThumbnailViewModel thumbnailViewModel, IMediaItem mediaItem,
			IThumbnailAccess thumbnailAccess) : base(thumbnailViewModel)
		{
			ThumbnailViewModel = thumbnailViewModel;
			ThumbnailAccess = thumbnailAccess;
			MediaItem = mediaItem;
		}

		private IMediaItem MediaItem { get; set; }
		private HomeItemThumbnailViewModel ThumbnailViewModel { get; set; }
		private IThumbnailAccess ThumbnailAccess { get; set; }

		/// <summary>
		/// Handles the 'Update' event for thumbnailing.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnThumbnailUpdated(object sender, EventArgs e)
		{
			BitmapSource bitmapSource = ThumbnailAccess.Thumbnails[MediaItem.Id].Bitmap;
			// An update that still has no bitmap keeps the handler attached, so a later update can
			// deliver it.
			if (bitmapSource != null)
			{
				ThumbnailViewModel.SetThumbnail(bitmapSource);
				ThumbnailAccess.Thumbnails[MediaItem.Id].ThumbnailUpdated -= OnThumbnailUpdated;
			}
		}

		public void AccessThumbnail()
		{
			BitmapSource bitmap = ThumbnailAccess.Thumbnails[MediaItem.Id].Bitmap;
			if (bitmap == null)
			{
				// Subscribing before the second read catches a load that finishes between the
				// first check and the subscription. Without it, that update would be missed and
				// the tile would stay blank.
				ThumbnailAccess.Thumbnails[MediaItem.Id].ThumbnailUpdated += OnThumbnailUpdated;
				bitmap = ThumbnailAccess.Thumbnails[MediaItem.Id].Bitmap;
				if (bitmap == null)
				{
					// Only queued when the bitmap is still missing after subscribing; the handler
					// then receives the result.
					ThumbnailAccess.QueueThumbnailToLoad(MediaItem);
					return;
				}
			}
			ThumbnailViewModel.SetThumbnail(bitmap);
		}

		internal void UnsubscribeFromEvents()
		{
			if (ThumbnailAccess != null)
			{
				ThumbnailAccess.Thumbnails[MediaItem.Id].ThumbnailUpdated -= OnThumbnailUpdated;
			}
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnsubscribeFromEvents();
			}

			base.Dispose(isDisposing);
		}
	}
}
