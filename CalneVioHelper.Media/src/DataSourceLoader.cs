using System.Threading.Tasks;
using Microsoft.Practices.Prism.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Extensions;
using Torrora.Media;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Sync;

namespace CalneVioHelper.Media {
	/// <summary>
	/// Detects the two desktop libraries, loads them in parallel, and triggers an album art fetch
	/// once the iTunes library has finished loading.
	/// </summary>
	public class DataSourceLoader : DisposableBase {
		private readonly IEventAggregator _eventAggregator;
		private AlbumArtFetcher _albumArtFetcher;
		private DataSource _iTunesDataSource;
		private DataSource _wmpDataSource;
		private WMPDetector _wmpDetector;
		private Task _startupTask;


		public DataSourceLoader(IEventAggregator eventAggregator) {
			_eventAggregator = eventAggregator;
		}

		public IDataSource ITunesDataSource {
			get { return _iTunesDataSource; }
		}

		public IDataSource WmpDataSource {
			get { return _wmpDataSource; }
		}

		public AlbumArtFetcher AlbumArtFetcher {
			get { return _albumArtFetcher; }
			set { _albumArtFetcher = value; }
		}

		/// <summary>
		/// Allow an external source to be notified that iTunes has been determined to be on this machine.
		/// </summary>
		public event System.EventHandler ITunesDetected;

		/// <summary>
		/// Initialize source-specific data sources (iTunes, Windows Media Player)
		/// </summary>
		public void Initialize() {
			InitializeITunes();
			InitializeWindowsMediaPlayer();
		}

		/// <summary>
		/// Initializes the iTunes library
		/// <para>Done synchronously as the AppDomain can't enter or exit in the middle of unmanaged code.</para>
		/// </summary>
		internal void InitializeITunes() {
			var iTunesDetector = new ITunesDetector(_eventAggregator);
			iTunesDetector.InitializeLibraryInfo();
			if (iTunesDetector.Status == DataSourceStatus.Found) {
				_iTunesDataSource = iTunesDetector.CreateDataSource();
				// Subscribing only after the data source exists means a fetch can only start for a
				// detected library.
				SubscribeToITunesLibraryLoadProgressUpdate();

				this.Raise(ITunesDetected);
			}
		}

		private void OnITunesLibraryLoadProgressUpdate(object sender, LibraryLoadProgressEventArgs e) {
			// The fetch runs only after processing completes, only if a fetcher has been assigned,
			// and only if the library has content. Otherwise there is nothing to map art onto.
			if (e.LibraryLoadProgress == LibraryLoadProgress.ProcessingCompleted
			    && _iTunesDataSource != null
			    && _albumArtFetcher != null
			    && _iTunesDataSource.Library.HasContent()) {
				// Runs off the load-progress thread so the caller of the progress event is not
				// blocked by file and automation work.
				Task.Factory.StartNew(() => _albumArtFetcher.FetchAvailableAlbumArt());
			}
		}

		/// <summary>
		/// Initializes the Microsoft Windows Media Player library
		/// <para>This code can be run asynchronously.</para>
		/// </summary>
		internal void InitializeWindowsMediaPlayer() {
			_wmpDetector = new WMPDetector(_eventAggregator, MediaDesktopHelperApplication.GetSTAScheduler());
			_wmpDetector.InitializeLibraryInfo();
			if (_wmpDetector.Status == DataSourceStatus.Found) {
				_wmpDataSource = _wmpDetector.CreateDataSource();
			}
		}

		/// <summary>
		/// Blocks until both libraries finish loading. A fault in either load is logged from its
		/// first inner exception and makes this return false.
		/// </summary>
		public bool Startup() {
			_startupTask = TaskWithLogging.StartNew(LoadDataSources, "DataSourceLoader Startup; Load Data Source.");
			try {
				_startupTask.Wait();
			}
			catch (System.AggregateException ae) {
				LogManager.FENRETOLogger.WriteExceptionToLog(ae.InnerException, LogConstants.LOG_ID_GENERAL_ERROR);
				return false;
			}
			return _startupTask.IsCompleted;
		}

		private void LoadDataSources() {
			// Either entry may be null when that player was not found. LoadDataSource skips nulls.
			DataSource[] dataSources = { _iTunesDataSource, _wmpDataSource };
			Parallel.ForEach(dataSources, LoadDataSource);
		}

		internal void LoadDataSource(IDataSource dataSource) {
			if (dataSource == null) {
				return;
			}

			var dataSourceInitializer = new DataSourceInitializer(_eventAggregator);
			dataSourceInitializer.LoadDataSource(dataSource, dataSource.MediaSource);

			// Windows Media Player doesn't provide a way to be notified when the library changes, so we have to start a background task to monitor.
			if (dataSource.MediaSource == MediaSource.WindowsMediaPlayerLibrary) {
				// Only reached for the WMP source, which exists only after _wmpDetector was
				// created in InitializeWindowsMediaPlayer.
				_wmpDetector.StartMonitoringLibraryUpdates();
			}
		}

		private void SubscribeToITunesLibraryLoadProgressUpdate() {
			if (_iTunesDataSource != null) {
				_iTunesDataSource.LibraryLoadProgressUpdate += OnITunesLibraryLoadProgressUpdate;
			}
		}

		private void UnsubscribeFromITunesLibraryLoadProgressUpdate() {
			if (_iTunesDataSource != null) {
				_iTunesDataSource.LibraryLoadProgressUpdate -= OnITunesLibraryLoadProgressUpdate;
			}
		}

		#region implementation of IDisposable
		protected override void Dispose(bool disposing) {
			if (disposing) {
				UnsubscribeFromITunesLibraryLoadProgressUpdate();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
