/*
 * Drives the home-screen album strip for a desktop music source. Thumbnails are built straight
 * from each track's album-art file, and the view model's empty-library warning text is filled in.
 * On construction it refreshes the warnings when the node's desktop source matches the view
 * model's source and no data source is set yet, and for the iTunes source it subscribes to the
 * desktop album-art-added event. That event resolves track ids against the current library and
 * passes the tracks it finds to AddThumbnails on the task factory. Library progress reaching
 * LibraryStateSet re-runs the warnings, and Dispose unsubscribes.
 */
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using CalneVio.Common.Resources;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Home;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.Controllers.Home
{
	internal class HomeDesktopAlbumsController : HomeAlbumsController
	{
		public HomeDesktopAlbumsController(HomeAlbumsViewModel viewModel, INode node,
			DefaultThumbHelperBase defaultThumbHelper) : base(viewModel, node, defaultThumbHelper)
		{
			if (_node.GetAssociatedMediaSource(MediaSource.Desktop) == ViewModel.MediaSource && _dataSource == null)
			{
				UpdateMusicSourceWarnings();
			}

			if (ViewModel.MediaSource == MediaSource.ITunes)
			{
				SubscribeToAlbumArtAddedEvent();
			}
		}

		/// <summary>
		/// Ignores the thumbnail access, default image and media type. The image comes from the
		/// track's own art file, so the item must be an IMusicTrack or the cast throws.
		/// </summary>
		protected override HomeItemThumbnailViewModel CreateThumbnailViewModel(IDiscreteMediaItem item, long ticks,
			uint pin, IThumbnailAccess thumbnailAcces, System.Windows.Media.Imaging.BitmapImage defaultImage,
			MediaType mediaType)
		{
			var track = (IMusicTrack) item;
			return new HomeDesktopAlbumThumbnailViewModel(track, ticks, pin);
		}

		protected override bool FilterDuplicates(IDiscreteMediaItem item)
		{
			if (base.FilterDuplicates(item))
			{
				return true;
			}

			var track = (IMusicTrack) item;
			// Besides the base result, tracks with no usable art also report true: a null path,
			// CopyAlbumArt off, or a missing file. The null test comes first so that Exists is
			// never read on a null path.
			return (track.ArtFilePath == null) || !track.CopyAlbumArt || !track.ArtFilePath.Exists;
		}

		private void OnAlbumArtAddedToCache(object sender, AlbumArtAddedEventArgs e)
		{
			// Events that arrive before a data source or library is attached are dropped.
			if (_dataSource == null || _dataSource.Library == null)
				return;

			var tracks = new List<IDiscreteMediaItem>();
			foreach (var id in e.TrackIds)
			{
				IMediaItem mediaItem;
                // Ids that do not resolve in the current library are skipped rather than failing
                // the whole batch.
                if (_dataSource.Library.TryResolve((IntegerTrackId) id, out mediaItem))
				{
					tracks.Add((IDiscreteMediaItem) mediaItem);
				}
			}

			if (tracks.Count > 0)
			{
                // Runs on the task factory instead of the thread that raised the event, and only
                // when at least one track resolved.
                _taskFactory.StartNew(() => AddThumbnails(tracks, true));
			}
		}

		/// <summary>
		/// Chooses the empty-library title and message. If the desktop data source cannot be
		/// resolved, it explains that iTunes or WMP is missing or unavailable and marks the library
		/// empty. Otherwise it sets the "no songs" text for the source and clears LibraryHasContent
		/// only when the library is null or empty; it never sets it to true.
		/// </summary>
		internal void UpdateMusicSourceWarnings()
		{
		    IDataSource musicDataSource;
            var resolved = Api.NodeRegistry.Desktop.TryGetDataSource(MediaSource.Desktop, out musicDataSource);
            if (!resolved)
			{
				string noSongsInMusicLibraryTitle = null;
				string noSongsInMusicLibraryMessage = null;

				// For any other source, or a non-null data source despite the failed lookup, both
				// texts stay null and are written as null.
				if (ViewModel.MediaSource == MediaSource.ITunes && musicDataSource == null)
				{
					var itunesStatus = ((DataSourceDetector) Api.NodeRegistry.Desktop.DataSourceDetectors[MediaSource.ITunes]).Status;

					// Check to see whether or not iTunes is available/unavailable
					if (itunesStatus == DataSourceStatus.Unavailable)
					{
						noSongsInMusicLibraryTitle = Language.___iTunesUnavailableTitle;
						noSongsInMusicLibraryMessage = Language.___iTunesUnavailableMessage;
					}
					else
					{
						noSongsInMusicLibraryTitle = string.Format(Language.___NotInstalled, Language.___iTunes);
						noSongsInMusicLibraryMessage = string.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___iTunes, Language.___WMP);
					}
				}
				else if (ViewModel.MediaSource == MediaSource.DirectShow && musicDataSource == null)
				{
					noSongsInMusicLibraryTitle = string.Format(Language.___NotInstalled, Language.___WMP);
					noSongsInMusicLibraryMessage = string.Format(Language.___InstallOrChangeMusicSourceFormat2, Language.___WMP, Language.___iTunes);
				}

				ViewModel.NoSongsInMusicLibraryTitle = noSongsInMusicLibraryTitle;
				ViewModel.NoSongsInMusicLibraryMessage = noSongsInMusicLibraryMessage;
				ViewModel.LibraryHasContent = false;
				return;
			}

		    // The text is set even when the library has content, so it is already in place if the
		    // library later empties.
		    if (ViewModel.MediaSource == MediaSource.ITunes)
			{
				ViewModel.NoSongsInMusicLibraryTitle = Language.___NoSongsIniTunesLibraryTitle;
                ViewModel.NoSongsInMusicLibraryMessage = Language.___NoSongsIniTunesLibraryMessage;
                
            }
			else
			{
				ViewModel.NoSongsInMusicLibraryTitle = Language.___NoSongsInWMPLibraryTitle;
                ViewModel.NoSongsInMusicLibraryMessage = Language.___NoSongsInWMPLibraryMessage;
			}
            if (musicDataSource.Library == null || !musicDataSource.Library.HasContent())
			{
				ViewModel.LibraryHasContent = false;
			}
		}

        /// <summary>
        /// Only LibraryStateSet is handled; every other progress stage is ignored, including the
        /// base handling.
        /// </summary>
        protected override void OnLibraryProgressUpdated(object sender, LibraryLoadProgressEventArgs e)
		{
			if (e.LibraryLoadProgress == LibraryLoadProgress.LibraryStateSet)
			{
				if (_node.GetAssociatedMediaSource(MediaSource.Desktop) == ViewModel.MediaSource)
				{
					UpdateMusicSourceWarnings();
				}
				else
				{
					base.OnLibraryProgressUpdated(sender, e);
				}
			}
		}

		private void SubscribeToAlbumArtAddedEvent()
		{
			Api.NodeRegistry.Desktop.AlbumArtAddedEvent += OnAlbumArtAddedToCache;
		}

		private void UnsubscribeFromAlbumArtAddedEvent()
		{
			Api.NodeRegistry.Desktop.AlbumArtAddedEvent -= OnAlbumArtAddedToCache;
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnsubscribeFromAlbumArtAddedEvent();
			}
			base.Dispose(isDisposing);
		}
	}
}
