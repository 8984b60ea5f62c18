/*
 * A single-instance WCF service that imports tracks and playlists into iTunes or Windows Media
 * Player. It resolves the shared DataSourceLoader when constructed, so it must be created after
 * the loader is registered. ImportMusic converts the serialized tracks, works out their distinct
 * parent folders, and passes them with the playlists to an importer for the chosen source. If that
 * media application is not running, it also queues the tracks and playlists as pending on the
 * matching data source. Importers are created on first use, cached, and disposed with the manager.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common;
using Torrora.Media;
using Torrora.Media.Music;
using Torrora.Media.Sync;
using Torrora.Media.Sync.MusicImport;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using CommonVM = CalneVio.Common.ViewModel;

namespace CalneVioHelper.Media
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MusicImportManager : DisposableBase, IMusicImportServer
    {
        private readonly IUnityContainer _unityContainer;
        private ITunesMusicImporter _iTunesMusicImporter;
        private WmpMusicImporter _wmpMusicImporter;
        private readonly DataSourceLoader _dataSourceloader;

        public MusicImportManager(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            _dataSourceloader = _unityContainer.Resolve<DataSourceLoader>();
        }

        public MusicImportResult ImportMusic(MediaSource mediaSource, SerializableMusicTrack[] serializedMusicTracks, DeviceImportedPlaylist[] playlists)
        {
            // The query is lazy. It converts the serialized tracks again on each enumeration: once
            // for the folders and again when ProcessPendingTracks uses them.
            var musicTracks = serializedMusicTracks.Select(track => SerializationHelper.ToMusicTrack(track));

            // The importer receives folders, not files. For example, three tracks in one folder
            // and one in another give two folders, provided the parent paths compare equal.
            var folders = musicTracks.Select(track => ((IFullPath)track.FilePath).Parent).Distinct();
            var musicImporter = GetMusicImporter(mediaSource);

            // A null playlists array would throw here, before any import work starts.
            var result = musicImporter.ImportTracks(folders, playlists.ToList());

            //If the application is not running, we need to add the new tracks, playlists explicitly.
            if(!musicImporter.IsMediaApplicationRunning)
            {
                ProcessPendingTracks(mediaSource, musicTracks, playlists);
            }
            
            return result;
        }

        private void ProcessPendingTracks(MediaSource mediaSource, IEnumerable<MusicTrack> musicTracks, DeviceImportedPlaylist[] playlists)
        {
            //Make these the pending tracks and playlists
            var dataSource = mediaSource == MediaSource.Itunes
                             ? (IDataSource) _dataSourceloader.ITunesDataSource
                             : _dataSourceloader.WmpDataSource;

            // If the matching source is not loaded, the pending tracks and playlists are dropped
            // without error.
            if(dataSource == null)
            {
                return;
            }

            ((MediaApplicationMusicDataSource)dataSource).AddPendingTracks(musicTracks, playlists);
        }

        /// <summary>
        /// Each importer is created once and cached. Because the service is single-instance, the
        /// cache lasts for the whole service lifetime.
        /// </summary>
        private IMusicImporter GetMusicImporter(MediaSource source)
        {
            if (source == MediaSource.WindowsMediaPlayer)
            {
                return _wmpMusicImporter ?? (_wmpMusicImporter = new WmpMusicImporter(_unityContainer));
            }
           
            if (source == MediaSource.Itunes)
            {
                // The iTunes importer captures ITunesDataSource as it is at the first call. A
                // source the loader sets later does not reach an importer that is already cached.
                return _iTunesMusicImporter ?? (_iTunesMusicImporter = new ITunesMusicImporter(_dataSourceloader.ITunesDataSource));
            }
            
            // Any source other than WMP or iTunes is rejected with this exception.
            throw new ArgumentException("Only supports iTunes and WMP");
        }

        public void FetchAlbumArt()
        {
            // This does nothing until MusicChannelServer's iTunes setup has created the fetcher.
            if (_dataSourceloader.AlbumArtFetcher != null)
            {
                _dataSourceloader.AlbumArtFetcher.FetchAvailableAlbumArt(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_iTunesMusicImporter != null)
                {
                    _iTunesMusicImporter.Dispose();
                }
                if (_wmpMusicImporter != null)
                {
                    _wmpMusicImporter.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
