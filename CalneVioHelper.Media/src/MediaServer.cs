/*
 * Serves a music library to devices over HTTP. StartWifiServer picks the data source for the
 * chosen media source, wires an HTTP listener's request events to the handlers here and starts it;
 * ShutDownWifiServer disposes it. The handlers match the requested library id against the one
 * served library and answer item, library query, library update and album art requests, while a
 * count of running requests switches the status between on and transferring. Each status change is
 * pushed over a named-pipe channel to the desktop, and failures to reach it are ignored. One
 * service instance takes calls concurrently, so start and stop are serialised by a lock; the
 * media-sharing members all throw a fault.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Common.Utilities;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.Device;
using Torrora.Media.MobileMediaSync;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync;
using Torrora.Media.Sync.Listener;
using Torrora.Media.Sync.MobileAlbumArt;
using Torrora.Media.Sync.MobileMediaSync;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Wms.Sync;

namespace CalneVioHelper.Media
{
    /// <summary>
    /// The helper's Wi-Fi music server (net.pipe://localhost/CalneVioHelper.MediaServer): the desktop's HttpMediaServer
    /// starts it on its music source, and the devices then sync over HTTP from that source's library. Each status change
    /// is published to the desktop's status host.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class MediaServer : DisposableBase, IWifiServerChannel
    {
        private readonly IUnityContainer _unityContainer;
        private readonly DataSourceLoader _dataSourceLoader;
        /// <summary>
        /// Per-device sync settings, shared by the authenticator, the library updater and the album
        /// art changes files.
        /// </summary>
        private readonly IMobileMediaSyncDisconnectedConfigurationManager _deviceConfiguration = new MobileMediaSyncDisconnectedRegistryManager();
        /// <summary>
        /// Guards creating, replacing and disposing the listener, since the single instance can
        /// receive start and stop calls at the same time.
        /// </summary>
        private readonly object _listenerLock = new object();
        private MediaHttpListener _listener;
        /// <summary>
        /// Set at each start and read by the request handlers; null when the chosen media source
        /// has no data source.
        /// </summary>
        private IDataSource _dataSource;
        /// <summary>
        /// Last status published; UpdateStatus compares against it so each change is sent once.
        /// </summary>
        private WifiServerStatus _status = WifiServerStatus.ServerOff;
        /// <summary>
        /// Number of HTTP requests in progress, changed with Interlocked because requests can run
        /// concurrently.
        /// </summary>
        private int _requestsRunning;

        public MediaServer(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            // Resolved once; it supplies the iTunes and Windows Media Player data sources that a
            // start chooses from.
            _dataSourceLoader = unityContainer.Resolve<DataSourceLoader>();
        }

        public void StartWifiServer(MediaSource mediaSource)
        {
            lock (_listenerLock)
            {
                // Any running listener is disposed first, so a second start replaces the first;
                // the lock is re-entered inside ShutDownWifiServer, which Monitor allows on the
                // same thread.
                ShutDownWifiServer();
                // Only iTunes and Windows Media Player map to a data source; any other value
                // leaves it null and the start fails below.
                _dataSource = mediaSource == MediaSource.ITunes ? _dataSourceLoader.ITunesDataSource
                    : mediaSource == MediaSource.WindowsMediaPlayer ? _dataSourceLoader.WmpDataSource : null;
                _listener = new HttpListenerFactory().ListenerOf(MediaHttpListener.MediaSyncListenUrl1);
                // Without the source's data source or the listener there is nothing to serve.
                if (_dataSource == null || !_listener.IsSupported)
                {
                    UpdateStatus(WifiServerStatus.StartFailed);
                    return;
                }
                // Handlers are attached before Listen, so no accepted request arrives without one.
                _listener.Authenticate = new DeviceAuthenticator(_deviceConfiguration).AuthenticateClient;
                _listener.OnItemRequest += OnItemRequest;
                _listener.LibraryQueryRequested += OnLibraryQueryRequested;
                _listener.LibraryUpdateRequested += OnLibraryUpdateRequested;
                _listener.AlbumArtRequested += OnAlbumArtRequested;
                _listener.AlbumArtComplete += OnAlbumArtComplete;
                _listener.WifiRequestReceived += OnWifiRequestReceived;
                _listener.WifiRequestComplete += OnWifiRequestComplete;
                try
                {
                    // An HttpListenerException from Listen is logged and reported as StartFailed;
                    // other exceptions leave this method.
                    _listener.Listen();
                    UpdateStatus(WifiServerStatus.ServerOn);
                }
                catch (HttpListenerException e)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(e, LogConstants.MediaServer.UnknownError);
                    UpdateStatus(WifiServerStatus.StartFailed);
                }
            }
        }

        public void ShutDownWifiServer()
        {
            lock (_listenerLock)
            {
                // Only an existing listener is shut down, so repeated calls publish ServerOff
                // once.
                if (_listener != null)
                {
                    _listener.Dispose();
                    _listener = null;
                    UpdateStatus(WifiServerStatus.ServerOff);
                }
            }
        }

        public WifiServerStatus GetCurrentWifiStatus()
        {
            return _status;
        }

        private void UpdateStatus(WifiServerStatus status)
        {
            // Repeated statuses return early, so a burst of requests publishes
            // ServerOnTransferring only once.
            if (_status == status)
            {
                return;
            }
            // The status is recorded before publishing, so it stays current even when the desktop
            // cannot be reached.
            _status = status;
            try
            {
                // A new channel is opened for each change and closed by the using block; when
                // TryGetChannel fails nothing is published.
                using (var channelFactory = new ChannelFactoryClient<IWifiServerStatusPublisher>(Constants.DesktopWifiNamedPipeAddress))
                {
                    IWifiServerStatusPublisher publisher;
                    if (channelFactory.TryGetChannel(out publisher))
                    {
                        publisher.PublishStatus(status);
                    }
                }
            }
            catch (Exception)
            {
                // The desktop hosts its status publisher only while its Wi-Fi server is on. Just ignore.
            }
        }

        private void OnWifiRequestReceived(object sender, EventArgs e)
        {
            // Each request raises the count; the first one switches the status to transferring and
            // later ones are dropped as duplicates.
            Interlocked.Increment(ref _requestsRunning);
            UpdateStatus(WifiServerStatus.ServerOnTransferring);
        }

        private void OnWifiRequestComplete(object sender, EventArgs e)
        {
            // Only the last request to finish returns to ServerOn: with two overlapping requests
            // the count goes 1, 2, 1, 0 and the status changes only at 0.
            if (Interlocked.Decrement(ref _requestsRunning) == 0)
            {
                UpdateStatus(WifiServerStatus.ServerOn);
            }
        }

        /// <summary>
        /// The served music library when the device names its id (hex), else null.
        /// </summary>
        private IMusicLibrary LibraryOf(string libraryId)
        {
            // Copied to a local so a concurrent start cannot swap the data source between the null
            // check and the read.
            var dataSource = _dataSource;
            var library = dataSource == null ? null : dataSource.Library as IMusicLibrary;
            IntegerLibraryId id;
            // A library is returned only when the id parses and its 64-bit value equals the served
            // library's; a parse failure or another library gives null.
            return library != null && IntegerLibraryId.TryParse(libraryId, out id) && id.AsInt64 == library.Id.AsInt64 ? library : null;
        }

        private void OnItemRequest(object sender, MediaItemRequestEventArgs e)
        {
            IMusicLibrary library = LibraryOf(e.Library);
            long trackId;
            IMusicTrack track;
            if (library == null)
            {
                // An unknown library and an unknown track get different responses, so the device
                // can tell which id was wrong.
                e.Response.SetUnknownLibrary();
            }
            else if (long.TryParse(e.Item, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out trackId) && library.TryResolve(new IntegerTrackId(trackId), out track))
            {
                // The item id was parsed as hex without prefix, so "1F" resolves track 31; a bad
                // id or a missing track falls to the unknown-item response.
                e.Response.Item = track;
            }
            else
            {
                e.Response.SetUnknownItem();
            }
        }

        private void OnLibraryQueryRequested(object sender, LibraryQueryEventArgs e)
        {
            // Gone tells the device that its library id no longer matches the one served.
            e.StatusCode = LibraryOf(e.LibraryId) != null ? HttpStatusCode.OK : HttpStatusCode.Gone;
        }

        /// <summary>
        /// Applies the changes the device posts to the source, then answers with the device's library file
        /// (DeviceLibraryUpdater); a device syncing over Wi-Fi is not connected, so it is written for the default
        /// capability and no selection.
        /// </summary>
        private void OnLibraryUpdateRequested(object sender, LibraryUpdateRequestEventArgs e)
        {
            IMusicLibrary library = LibraryOf(e.LibraryId);
            uint devicePin;
            // The PIN is hex: "0000002A" parses to 42; a bad PIN is answered like an unknown
            // library.
            if (library == null || !uint.TryParse(e.DevicePin, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out devicePin))
            {
                e.Response.SetUnknownLibrary(e.LibraryId);
                return;
            }
            // Changes the device posts are applied before the file is built, so the returned file
            // already reflects them.
            if (e.UpdateStream != null)
            {
                var deviceChanges = new DeviceChanges();
                deviceChanges.ReadChanges(e.UpdateStream);
                MobileChangeHandler.ApplyMobileMediaChanges(deviceChanges, null, _dataSource.MediaSource, library, _unityContainer);
            }

            var updater = new DeviceLibraryUpdater(_deviceConfiguration, devicePin, new DestinationMediaCompatibility(DeviceCapability.Default),
                new List<IMusicTrack>(), _dataSource.MediaSource, library);
            var libraryFile = new MemoryStream();
            IncrementalLoadOptions incrementalLoadOptions;
            string md5Hash;
            // Cached art offsets are looked up by the PIN as eight uppercase hex digits (42 gives
            // "0000002A"). A failed build, or an MD5 equal to the one the device sent, means the
            // device already has this file.
            if (!updater.ProcessUpdateRequest(library.Id, libraryFile, MobileChangeHandler.ReadCachedArtOffsetsFromFile(devicePin.ToString("X8"), library),
                    e.IncrementalWithIndex, out incrementalLoadOptions, out md5Hash) || md5Hash == e.Md5Hash)
            {
                e.Response.SetUnchangedLibrary();
                return;
            }
            byte[] content = libraryFile.ToArray();
            if (e.Response.IsCompressed)
            {
                var compressed = new MemoryStream();
                // The gzip stream is disposed before ToArray so its last block and footer are
                // written; MemoryStream.ToArray still works on the closed stream.
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
                {
                    gzip.Write(content, 0, content.Length);
                }
                content = compressed.ToArray();
            }
            var builder = new StreamBuilder();
            builder.AddSegment(new BufferSegment(content));
            e.Response.Content = builder;
            // The MD5 is the one the updater returned for the file it wrote, so it is not a hash
            // of the gzip bytes.
            e.Response.ContentMd5 = md5Hash;
            e.Response.IncrementalUpdateOption = (int)incrementalLoadOptions;
            e.Response.IncrementalWithIndex = e.IncrementalWithIndex;
        }

        private AlbumArtChangesFile AlbumArtChangesOf(AlbumArtRequestEventArgs e)
        {
            IMusicLibrary library = LibraryOf(e.LibraryId);
            // Null when the library is not served; otherwise the changes file for the device's PIN
            // under the served library.
            return library == null ? null : new AlbumArtChangesFileManager(_deviceConfiguration, library.Id).GetChangesFile(e.DevicePin);
        }

        /// <summary>
        /// Sends the device the art of the next album in its changes file; none left gives "not modified".
        /// </summary>
        private void OnAlbumArtRequested(object sender, AlbumArtRequestEventArgs e)
        {
            AlbumArtChangesFile changesFile = AlbumArtChangesOf(e);
            bool moreChanges;
            // Without a changes file or a pending change, the response is left as it is.
            AlbumArtChange change = changesFile == null ? null : changesFile.GetChangedAlbumPath(out moreChanges);
            if (change != null)
            {
                var builder = new StreamBuilder();
                builder.AppendFile(change.AlbumArtPath, FileSegment.MaxSize);
                e.Response.AlbumId = change.AlbumId;
                e.Response.Content = builder;
            }
        }

        private void OnAlbumArtComplete(object sender, AlbumArtCompleteEventArgs e)
        {
            AlbumArtChangesFile changesFile = AlbumArtChangesOf(e);
            // An album id that does not convert gives null, and nothing is cleared.
            IntegerAlbumId albumId = AlbumIdConversion.FromString(e.AlbumId);
            if (changesFile != null && albumId != null)
            {
                // Clearing the delivered change lets the next art request move on to the next
                // album.
                changesFile.ClearChange(albumId);
            }
        }

        #region IMediaSharing: media sharing is not served by the helper
        /// <summary>
        /// Every media-sharing member throws this typed fault, which WCF returns to the client as a
        /// fault message.
        /// </summary>
        private static FaultException<MediaSharingError> MediaSharingFault()
        {
            return new FaultException<MediaSharingError>(new MediaSharingError("Media sharing is not served by the helper."));
        }

        public void UpdateMediaSharing(MediaSharingSettings settings) { throw MediaSharingFault(); }
        public MediaSharingSettings GetSettings() { throw MediaSharingFault(); }
        public List<MediaSharingClientInfo> GetClients() { throw MediaSharingFault(); }
        public void SetClientSharing(string macAddress, bool isSharingEnabled) { throw MediaSharingFault(); }
        public void SetSecurityMode(MediaSharingSecurityMode mode) { throw MediaSharingFault(); }
        public MediaSharingSecurityMode GetSecurityMode() { throw MediaSharingFault(); }
        public void InitializeMediaSharing() { throw MediaSharingFault(); }
        public void NotifyNetworkSettingsChanged() { throw MediaSharingFault(); }
        public void NotifyMusicSharingOptionChanged() { throw MediaSharingFault(); }
        public void AddSharingFolders(MediaSharingContentType contentType, IEnumerable<string> folderPathsForContent) { throw MediaSharingFault(); }
        public void SetITunesXmlConfiguration(string fileLocation) { throw MediaSharingFault(); }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The listener is stopped only on an explicit dispose.
                ShutDownWifiServer();
            }
            base.Dispose(disposing);
        }
    }
}
