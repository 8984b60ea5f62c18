using System.Windows.Media.Imaging;
using CalneVio.Common.Resources;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Home;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncNodes;
using System.Collections.Generic;

namespace CalneVio.Media.Controllers.Home
{
	/// <summary>
	/// Album strip for a device. Art comes from the device thumbnail cache, and tracks whose art
	/// has not loaded yet are held back until it does.
	/// </summary>
	internal class HomeDeviceAlbumsController : HomeAlbumsController
	{
		/// <summary>
		/// Waiting for Album Art to be loaded
		/// </summary>
		private readonly IDictionary<IMediaRef, IDiscreteMediaItem> _pendingThumbnails;

		/// <summary>
		/// Guards _pendingThumbnails. The map is touched from thumbnail-update callbacks as well as
		/// the add path.
		/// </summary>
		private readonly object _pendingThumbnailsLock = new object();

		public HomeDeviceAlbumsController(HomeAlbumsViewModel viewModel, INode node, DefaultThumbHelperBase defaultThumbHelper) : base(viewModel, node, defaultThumbHelper)
		{
			_pendingThumbnails = new Dictionary<IMediaRef, IDiscreteMediaItem>();
		}

		protected override HomeItemThumbnailViewModel CreateThumbnailViewModel(IDiscreteMediaItem item, long ticks, uint pin, IThumbnailAccess thumbnailAcces, BitmapImage defaultImage, MediaType mediaType)
		{
			var track = (IMusicTrack) item;

			// Verified tracks use the device thumbnail. Unverified ones fall back to their
			// original desktop track's art file.
			if (track.IsVerified())
			{
				var album = track.Album;
				var albumId = album.Id;

				var bitmapSource = ThumbnailAccess.Thumbnails[albumId].Bitmap;
				if (bitmapSource == null)
				{
					// Prep for an update of the thumbnail.
					ThumbnailAccess.Thumbnails[albumId].ThumbnailUpdated += OnAlbumArtUpdated;

					// The bitmap is read again after subscribing so that a load finishing between
					// the first check and the subscription is not missed.
					bitmapSource = ThumbnailAccess.Thumbnails[albumId].Bitmap;
					if (bitmapSource == null)
					{
						lock (_pendingThumbnailsLock)
						{
							// Nothing is queued once dispose has started, because Dispose
							// unsubscribes only the albums in the pending map.
							if (!IsDisposeRequested)
							{
								// mark that the track is pending, so that next track won't be included in a list of new albums.
								_pendingThumbnails[albumId] = item;
								// queue thumbnail to be loaded.
								thumbnailAcces.QueueThumbnailToLoad(album);
							}
						}
						// Null means no thumbnail yet. HandleItemAddProcessed keeps the album
						// signature for pending tracks so later tracks of that album are skipped.
						return null;
					}

					// The art was already there on the second read, so the handler is not needed.
					ThumbnailAccess.Thumbnails[albumId].ThumbnailUpdated -= OnAlbumArtUpdated;
				}

				return new HomeDeviceAlbumThumbnailViewModel(track.Album, bitmapSource, track.DateAdded.Ticks, _node.Pin);
			}
			else
			{
				var originalDesktopItem = ((IDeviceMediaItem) track).OriginalDesktopItem as IMusicTrack;

				// Dropped tracks show art only when the desktop original has an existing art file
				// with copying allowed.
				if (originalDesktopItem == null || originalDesktopItem.ArtFilePath == null || !originalDesktopItem.CopyAlbumArt || !originalDesktopItem.ArtFilePath.Exists)
				{
					return null;
				}

				// Dropped tracks
				return new HomeDesktopAlbumThumbnailViewModel(originalDesktopItem, track.DateAdded.Ticks, _node.Pin){IsAnimateOnLoad = true};
			}
		}

		protected override bool FilterDuplicates(IDiscreteMediaItem item)
		{
			lock (_pendingThumbnailsLock)
			{
				// The pending track itself is let through, so it is not rejected as a duplicate of
				// its own album when it is retried.
				if (IsPendingTrack((IMusicTrack) item))
				{
					return false;
				}
			}

			return base.FilterDuplicates(item);
		}

		protected override void HandleItemAddProcessed(IDiscreteMediaItem item, bool isSuccess)
		{
			var signature = GetMatchSignature(item);

			bool isPending;
			lock (_pendingThumbnailsLock)
			{
				isPending = !isSuccess && IsPendingTrack((IMusicTrack) item);
			}

			// When failed because Thumbnail is not yet loaded
			if (isPending)
			{
				_albumSignatures.Add(signature);
			}
			else
			{
                base.HandleItemAddProcessed(item, isSuccess);
			}
		}

		/// <summary>
		/// Another chance to add the pending track hanging for Album Art
		/// Get called after Thumbnail got updated. Here is the flow :
		/// First track of a new album comes, then
		/// 1) add the album to poolAlbumSignatures and wait for its thumbnail update;
		/// 2) any new track of the album comes, it will get skipped but will add the album to poolAlbumSignatures;
		/// when thumbnail updates, poolAlbumSignatures will contains the album and thumbnail added will be updated,
		/// but new track of the album will not get added to viewmodel. 
		/// </summary>
		private void OnAlbumArtUpdated(object sender, System.EventArgs e)
		{
			var albumId = ((Thumbnail) sender).Id;

			IDiscreteMediaItem pendingItem;
			if (TryGetPendingItem(albumId, out pendingItem))
			{
				// Since pending items wait here, automatically the assumption is that the album art is available. So,
				// will call AddThumbnails
				ThumbnailAccess.Thumbnails[albumId].ThumbnailUpdated -= OnAlbumArtUpdated;
				// AddThumbnails runs before the entry is removed, so IsPendingTrack still matches
				// during the retry and FilterDuplicates lets the track through.
				AddThumbnails(new[]{ pendingItem }, false);

				lock (_pendingThumbnailsLock)
				{
					_pendingThumbnails.Remove(albumId);
				}
			}
		}

		/// <summary>
		/// Get pending track for specified album
		/// </summary>
		/// <param name="albumId">Album Id</param>
		/// <param name="pendingItem">Available of returned</param>
		/// <returns>True, if there is pending track waiting for thumbnail update, False otherwise</returns>
		private bool TryGetPendingItem(IMediaRef albumId, out IDiscreteMediaItem pendingItem)
		{
			lock (_pendingThumbnailsLock)
			{
				return _pendingThumbnails.TryGetValue(albumId, out pendingItem);
			}
		}

		private bool IsPendingTrack(IMusicTrack track)
		{
			IDiscreteMediaItem pendingItem;
			// Callers must hold _pendingThumbnailsLock.
			return _pendingThumbnails.TryGetValue(track.Album.Id, out pendingItem) && track.Equals(pendingItem);
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
                lock (_pendingThumbnailsLock)
                {
                    // Every album still pending has a handler attached, so each one is detached
                    // before the map is cleared.
                    foreach (var id in _pendingThumbnails.Keys)
                    {
                        ThumbnailAccess.Thumbnails[id].ThumbnailUpdated -= OnAlbumArtUpdated;
                    }
                    _pendingThumbnails.Clear();
                }
			}

			base.Dispose(isDisposing);
		}
	}
}
