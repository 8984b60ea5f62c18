/*
 * A per-session WCF service that lets a client page through a music library. Initialize resolves
 * the loader through the static Resolver, which the application constructor sets. It picks the
 * iTunes or WMP data source and copies that source's tracks and playlists into lists, keeping an
 * enumerator over each. GetTracks and GetPlaylists then each return up to 100 items per call and
 * report whether more remain. All paging state lives in instance fields, so a client must call
 * Initialize earlier in the same session.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ServiceModel;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Media;
using Torrora.Media.Common;
using Torrora.Media.Music;
using Torrora.Media.Source;

namespace CalneVioHelper.Media
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class RemoteLibraryBuilder : DisposableBase, IRemoteLibraryBuilder
    {
        private List<IMusicTrack> _allTracks;
        private List<IMusicPlaylist> _allPlaylists;
        private IEnumerator _allTracksEnumerator;
        private IEnumerator _allPlaylistsEnumerator;
        /// <summary>
        /// Stays 0 when the library is null, and that value is what Initialize returns in that
        /// case.
        /// </summary>
        private long _id;

        /// <summary>
        /// Shared by all sessions and assigned before the host opens.
        /// </summary>
        public static IUnityContainer Resolver { get; set; }

        private static IDataSource GetDataSource(MediaSource mediaSource, DataSourceLoader loader)
        {
            if(mediaSource == MediaSource.Itunes)
            {
                // iTunes is loaded on demand here; a missing WMP source is not.
                if(loader.ITunesDataSource == null)
                {
                    //If iTunes is not loaded, that means the application was started after the Desktop was loaded.
                    //In that case, we need to first load iTunes.
                    LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO, "Loading iTunes on Desktop Startup.");
                    loader.InitializeITunes();
                    loader.LoadDataSource(loader.ITunesDataSource);
                }
                return loader.ITunesDataSource;
            }
            // Any other source yields null, which makes Initialize return -1.
            return mediaSource == MediaSource.WindowsMediaPlayer ? loader.WmpDataSource : null;
        }

        public long Initialize(MediaSource mediaSource)
        {
            var loader = Resolver.Resolve<DataSourceLoader>();

            var dataSource = GetDataSource(mediaSource, loader);
            if(dataSource == null)
            {
                // -1 means there is no data source. A null library instead returns the current _id
                // and leaves the enumerators null, so paging then returns empty arrays.
                return -1;
            }
            var musicLibrary = (IMusicLibrary)dataSource.Library;
            if (musicLibrary != null)
            {
                _id = ((IntegerMediaId)musicLibrary.Id).AsInt64;
                // The tracks and playlists are copied into new lists, so changes to the library
                // after this point do not affect the paging.
                _allTracks = new List<IMusicTrack>(musicLibrary.Tracks);
                _allPlaylists = new List<IMusicPlaylist>(musicLibrary.Playlists);
                // The struct enumerators are boxed into IEnumerator fields. This lets each
                // MoveNext on a field advance the same stored position across calls.
                _allTracksEnumerator = _allTracks.GetEnumerator();
                _allPlaylistsEnumerator = _allPlaylists.GetEnumerator();
            }

            return _id;
        }

        public SerializableMusicTrack[] GetTracks(out bool hasMoreTracks)
        {
            if (_allTracksEnumerator == null)
            {
                hasMoreTracks = false;
                return new SerializableMusicTrack[0];
            }

            var tracks = new List<SerializableMusicTrack>();
            // The flag stays true unless the enumerator runs out during this batch. With exactly
            // 100 tracks, the first call returns 100 tracks and true, and the second returns none
            // and false.
            hasMoreTracks = true;

            for (var i = 0; i < 100; i++)
            {
                if (_allTracksEnumerator.MoveNext())
                {
                    var musicTrack = (MusicTrack)_allTracksEnumerator.Current;
                    tracks.Add(SerializationHelper.ToSerializableMusicTrack(musicTrack));
                }
                else
                {
                    hasMoreTracks = false;
                    break;
                }
            }

            // Sorting is applied only within a batch. The order across batches follows the library
            // order.
            tracks.Sort(new RecentlyAddedSorter());
            
            return tracks.ToArray();
        }

        public SerializablePlaylist[] GetPlaylists(out bool hasMorePlaylists)
        {
            if (_allPlaylistsEnumerator == null)
            {
                hasMorePlaylists = false;
                return new SerializablePlaylist[0];
            }

            var playlists = new List<SerializablePlaylist>();
            hasMorePlaylists = true;
            for (var i = 0; i < 100; i++)
            {
                if (_allPlaylistsEnumerator.MoveNext())
                {
                    var playlist = (IMusicPlaylist)_allPlaylistsEnumerator.Current;
                    playlists.Add(SerializationHelper.ToSerializablePlaylist(playlist));
                }
                else
                {
                    hasMorePlaylists = false;
                    break;
                }
            }
            return playlists.ToArray();
        }

        private class RecentlyAddedSorter : IComparer<SerializableMusicTrack>
        {
            public int Compare(SerializableMusicTrack x, SerializableMusicTrack y)
            {
                // Comparing y to x reverses the order, so the newest DateAdded comes first.
                return y.DateAdded.CompareTo(x.DateAdded);
            }
        }
    }
}
