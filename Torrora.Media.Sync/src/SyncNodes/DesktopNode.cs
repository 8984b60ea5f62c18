/*
 * Represents the desktop as a sync node whose music requests resolve to whichever music source is
 * active, as held in settings built from the data source detectors. The constructor sets up a
 * desktop work manager and its monitor, and re-raises album-art events from the event aggregator
 * to its own listeners. InitializeSettings must run before ActiveMusicSource is assigned, because
 * the setter writes straight into those settings. It also opens a service host in the background
 * that Dispose closes. A user-level "has copied media" flag is read lazily from configuration and
 * committed when first set.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Configuration;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell.Watcher.Events;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Common.Configuration;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Services.Common;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Tasks;
using Torrora.Media.Device.DataSourceDetection;
using Torrora.Media.Device.PathAssignment;
using Torrora.Media.Source;
using Torrora.Media.Source.Music;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncEngine;
using Task = System.Threading.Tasks.Task;

namespace Torrora.Media.Sync.SyncNodes {
	public class DesktopNode : NodeBase, IDesktopNode  {
		#region Private Fields

		private ServiceHost _musicLibraryChangeNotificationServer;

		private MusicSourceSettings _settings;
		private DesktopNodeWorkManagerMonitor _workManagerMonitor;
		/// <summary>
		/// Null means the flag has not yet been read from user configuration; after the first read
		/// or set it caches the value.
		/// </summary>
		private bool? _userHasCopiedMedia;

		#endregion

		#region Public Events

		public event EventHandler<MusicSourceChangedEventArgs> MusicSourceChangedEvent;
		public event EventHandler<AlbumArtAddedEventArgs> AlbumArtAddedEvent;
		public event EventHandler UserHasCopiedMediaChangedEvent;

		#endregion
		
		#region Constructor

		public DesktopNode(IUnityContainer container)
			: base(container) {
			_nodeWorkManager = new DesktopNodeWorkManager(new DesktopPathAssigner(), new DesktopNodeWorkFactory(), container);
			_workManagerMonitor = new DesktopNodeWorkManagerMonitor(this);
			EventAggregator.GetEvent<MusicChannelAlbumArtAddedEvent>().Subscribe(RaiseAlbumArtAdded);

			// The desktop node marks itself connected and linked as soon as it is constructed.
			IsWorkQueueConnected = true;
			IsLinked = true;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Reads as None until InitializeSettings has created the settings.
		/// </summary>
		public MediaSource ActiveMusicSource {
			get {
				return _settings != null ? _settings.DefaultMusicSource : MediaSource.None;
			}
			private set { _settings.DefaultMusicSource = value; }
		}

		private void RaiseAlbumArtAdded(AlbumArtAddedEventArgs eventArgs) {
			this.Raise(AlbumArtAddedEvent, eventArgs);
		}
		#endregion

		#region Overrides

		public override uint Pin {
			get { return 0; }
		}

		public override IFolderPath GetMediaRootPath(MediaSource mediaSource) {
			return null;
		}

		/// <summary>
		/// A request for Music is redirected to the active music source, so it fails or returns
		/// None-based results before settings exist.
		/// </summary>
		public override bool TryGetDataSource<T>(MediaSource source, out T dataSource) {
			if (source == MediaSource.Music) {
				source = ActiveMusicSource;
			}			

			return base.TryGetDataSource(source, out dataSource);
		}

		public override T GetDataSource<T>(MediaSource source) {
			if (source == MediaSource.Music) {
				source = ActiveMusicSource;
			}

			return base.GetDataSource<T>(source);
		}

		public override bool ShouldBlacklistNewDeviceMedia(MediaSource mediaSource) {
			return false;
		}

		public override void SetBlacklistNewDeviceMedia(MediaSource mediaSource, bool blacklist) {
		}

		/// <summary>
		/// Every music-like source, including Pandora, Radio and MusicInDevices, maps to the active
		/// source. The device variants of video, image and file transfer fold into their base
		/// source, e.g. VideoInDevices gives Video. Anything unlisted gives None.
		/// </summary>
		public override MediaSource GetAssociatedMediaSource(MediaSource sourceMedia) {
			switch (sourceMedia) {
				case MediaSource.Pandora:
				case MediaSource.Radio:
				case MediaSource.Music:
				case MediaSource.MusicInDevices:
					return ActiveMusicSource;

				case MediaSource.Video:
				case MediaSource.VideoInDevices:
					return MediaSource.Video;

				case MediaSource.Image:
				case MediaSource.ImageInDevices:
					return MediaSource.Image;

				case MediaSource.FileTransfer:
				case MediaSource.FileTransferInDevices:
					return MediaSource.FileTransfer;

				case MediaSource.Radiohead:
					return MediaSource.Radiohead;

				default:
					return MediaSource.None;
			}
		}

		public bool UserHasCopiedMedia {
			get {
				// A missing setting defaults to false.
				if (!_userHasCopiedMedia.HasValue) {
					_userHasCopiedMedia = SimpleConfiguration.GetSetting(Container, MediaConfiguration.MediaSection, ConfigurationLevel.User, MediaConfiguration.UserHasCopiedMedia, false);
				}

				return _userHasCopiedMedia.Value;
			}
		}

		public void SetUserHasCopiedMedia() {
			// Only a cached true short-circuits, so an unread or false flag is committed and the
			// change event is raised.
			if (_userHasCopiedMedia.HasValue && _userHasCopiedMedia.Value) return;

			_userHasCopiedMedia = true;
			SimpleConfiguration.CommitSetting(Container, MediaConfiguration.MediaSection, ConfigurationLevel.User, MediaConfiguration.UserHasCopiedMedia, true);
			this.Raise(UserHasCopiedMediaChangedEvent);
		}

		public void ChangeActiveMusicSource(MediaSource source) {
			// Only Pandora or Radio are accepted, and re-selecting the current source is ignored,
			// so listeners are not told of a non-change.
			if (source != ActiveMusicSource && (source == MediaSource.Pandora || source == MediaSource.Radio)) {
				ActiveMusicSource = source;
				var dataSource = this.GetDataSource<IDataSource>(source);
				this.Raise(MusicSourceChangedEvent, new MusicSourceChangedEventArgs(source));

				// Album art is fetched on a background task that is not awaited, and only for
				// Pandora with a resolved data source.
				if (ActiveMusicSource == MediaSource.Pandora && dataSource != null) {
					Task.Factory.StartNew(MusicImportHelper.TryFetchAlbumArt);
				}
			}
		}

		protected override void InitializeSettings() {
			_settings = new MusicSourceSettings(DataSourceDetectors);

			// The host is created and opened off the calling thread, so the field stays null until
			// that task runs.
			TaskWithLogging.StartNew(() => {
				var serialize = new MusicChannelCallbackServer(EventAggregator);
				var address = WcfUriBuilder.GenerateUri("Torrora.Media.MusicChannelCallbackServer");
				_musicLibraryChangeNotificationServer = new ServiceHost(serialize, address);
				_musicLibraryChangeNotificationServer.Open();
			}, "Start Library Change Notification Server");
		}

		protected override void LoadDataSourceDetectors() {
			var loader = new DesktopDataSourceDetectorLoader(Container, this);
			loader.Load();
		}

		/// <summary>
		/// The InDevices variants and Radiohead are not valid here, even though
		/// GetAssociatedMediaSource maps them.
		/// </summary>
		protected override bool IsValidMediaSource(MediaSource source) {
			switch (source) {
				case MediaSource.Pandora:
				case MediaSource.Radio:
				case MediaSource.Video:
				case MediaSource.Music:
				case MediaSource.Image:
				case MediaSource.FileTransfer:
					return true;
			}

			return false;
		}

		/// <summary>
		/// The source is first mapped, so Music targets the active music source. Non-filesystem
		/// data sources are silently skipped. The add itself is deferred until that data source has
		/// loaded.
		/// </summary>
		public void AddImportPathToDataSource(MediaSource source, IFolderPath importFolderPath) {
            MediaSource mediaSource = GetAssociatedMediaSource(source);
		    IDataSource dataSource = GetDataSource<IDataSource>(mediaSource);

		    var fsDataSource = dataSource as FilesystemDataSource;
            if (fsDataSource == null) {
		        return;
		    }

            ExecuteWhenDataSourceLoaded(mediaSource, () => fsDataSource.InitiateAddNewList(
                importFolderPath.OriginalPath,
                true,
                obj => false,
                true));
        }

		protected override void TurnOffWatcherForDataSource(MediaSource mediaSource) {
		}

		protected override void Dispose(bool disposing) {
			// Fields are nulled after release so that a second Dispose call skips them.
			if (disposing) {
				if (_musicLibraryChangeNotificationServer != null) {
					_musicLibraryChangeNotificationServer.Close();
					_musicLibraryChangeNotificationServer = null;
				}
				if (_workManagerMonitor != null) {
					_workManagerMonitor.Dispose();
					_workManagerMonitor = null;
				}
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
