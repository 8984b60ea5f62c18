/*
 * Forwards music library changes and newly added album art to the desktop over WCF. The
 * constructor subscribes to WMP library changes if that source already exists. For iTunes, it
 * either sets up at once or waits for the loader's ITunesDetected event. iTunes setup creates an
 * AlbumArtFetcher, stores it on the shared loader, starts its monitoring, and relays its
 * AlbumArtAdded events. Every notification opens a fresh channel to the callback server and
 * swallows all exceptions, so a desktop that is not listening causes no error here.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Library;
using Torrora.Media.Music;
using Torrora.Media.Source.Music;

namespace CalneVioHelper.Media
{
    public class MusicChannelServer : DisposableBase
    {
        private readonly DataSourceLoader _dataSourceLoader;

        public MusicChannelServer(DataSourceLoader dataSourceLoader)
        {
            _dataSourceLoader = dataSourceLoader;

            // Both data sources are checked only once, here. A WMP source that appears later is
            // not subscribed, while a late iTunes source is picked up through ITunesDetected.
            if (_dataSourceLoader.ITunesDataSource != null)
            {
                InitializeITunesAlbumArtFetcher();
            }
            else
            {
                _dataSourceLoader.ITunesDetected += OnITunesDetected;
            }

            if (_dataSourceLoader.WmpDataSource != null)
            {
                _dataSourceLoader.WmpDataSource.LibraryStructureChanged += OnWmpLibraryChanged;
            }
        }

        private void InitializeITunesAlbumArtFetcher()
        {
            _dataSourceLoader.ITunesDataSource.LibraryStructureChanged += OnITunesLibraryChanged;
            // The fetcher is stored on the shared loader so MusicImportManager.FetchAlbumArt and
            // the iTunes change handler use this same instance.
            _dataSourceLoader.AlbumArtFetcher = new AlbumArtFetcher(_dataSourceLoader);
            _dataSourceLoader.AlbumArtFetcher.MonitorForNewAlbumArt();
            _dataSourceLoader.AlbumArtFetcher.AlbumArtAdded += OnAlbumArtAdded;
        }

        private void OnITunesDetected(object sender, EventArgs e)
        {
            InitializeITunesAlbumArtFetcher();
        }

        private void OnWmpLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            NotifyDesktopLibraryChange(MediaSource.WindowsMediaPlayer);
        }

        /// <summary>
        /// Only InitializeITunesAlbumArtFetcher subscribes this handler, and that method also
        /// creates the fetcher used below.
        /// </summary>
        private void OnITunesLibraryChanged(object sender, LibraryStructureChangeEventArgs e)
        {
            // When there are no changes, the desktop is not notified at all.
            if (!e.ChangesFound())
            {
                return;
            }
            // The set collapses albums that compare equal. For example, ten added tracks whose
            // Album is the same object yield one entry, so art is requested once per album.
            var messages = new HashSet<IMusicAlbum>();
            if (e.DetectedItemsChanges != null)
            {
                // Only added items that are IMusicTrack contribute albums; other kinds of change
                // only lead to the library-change notification.
                foreach (var msg in from addedItem in e.DetectedItemsChanges.AddedItems.OfType<IMusicTrack>() select addedItem)
                {
                    messages.Add(msg.Album);
                }
            }

            if (messages.Count > 0)
            {
                _dataSourceLoader.AlbumArtFetcher.FetchAvailableAlbumArt(messages);
            }

            // The desktop is notified even when no album needed art.
            NotifyDesktopLibraryChange(MediaSource.Itunes);
        }

        private void OnAlbumArtAdded(object sender, AlbumArtAddedEventArgs eventArgs)
        {
            NotifyDesktopAlbumArtAdded(eventArgs);
        }

        private void NotifyDesktopLibraryChange(MediaSource mediaSource)
        {
            try
            {
                // A new factory is built for each notification and disposed at the end of the
                // using block, so no channel is kept between calls.
                using (var channelFactory = new ChannelFactoryClient<IMusicChannelCallbackServer>(WcfUriBuilder.GenerateUri("Torrora.Media.MusicChannelCallbackServer").ToString()))
                {
                    IMusicChannelCallbackServer proxy;
                    // When no channel can be obtained, the notification is dropped without an
                    // error.
                    if (channelFactory.TryGetChannel(out proxy))
                    {
                        proxy.NotifyLibraryChanged(mediaSource);
                    }
                }
            }
            catch (Exception)
            {
                //We tried to initialize WCF, but probably the service is not running. Just ignore.
            }
        }

        private void NotifyDesktopAlbumArtAdded(AlbumArtAddedEventArgs eventArgs)
        {
            try
            {
                // This uses the same per-call channel pattern and callback address as the
                // library-change notification.
                using (var channelFactory = new ChannelFactoryClient<IMusicChannelCallbackServer>(WcfUriBuilder.GenerateUri("Torrora.Media.MusicChannelCallbackServer").ToString()))
                {
                    IMusicChannelCallbackServer proxy;
                    if (channelFactory.TryGetChannel(out proxy))
                    {
                        proxy.NotifyAlbumArtAdded(eventArgs);
                    }
                }
            }
            catch (Exception)
            {
                //We tried to initialize WCF, but probably the service is not running. Just ignore.
            }
        }

        /// <summary>
        /// Removes the handlers the constructor and iTunes setup attached, but only for sources
        /// that exist at the time of disposal. ITunesDetected is removed only inside the iTunes
        /// branch.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_dataSourceLoader.ITunesDataSource != null)
                {
                    _dataSourceLoader.ITunesDataSource.LibraryStructureChanged -= OnITunesLibraryChanged;
                    _dataSourceLoader.AlbumArtFetcher.AlbumArtAdded -= OnAlbumArtAdded;
                    _dataSourceLoader.ITunesDetected -= OnITunesDetected;
                }

                if (_dataSourceLoader.WmpDataSource != null)
                {
                    _dataSourceLoader.WmpDataSource.LibraryStructureChanged -= OnWmpLibraryChanged;
                }
            }

            base.Dispose(disposing);
        }
    }
}
