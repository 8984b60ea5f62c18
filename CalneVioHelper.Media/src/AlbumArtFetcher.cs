using System.Collections.Generic;
using System.IO;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common.Utils;
using Torrora.Media;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Music;


namespace CalneVioHelper.Media {
	/// <summary>
	/// Copies album art from the player's cached .itc files into the sync art cache, then falls
	/// back to the player's automation interface for albums the files did not cover.
	/// </summary>
	public class AlbumArtFetcher : DisposableBase {
		private DataSourceLoader _dataSourceLoader;
		private FileSystemWatcher _albumArtWatcher;
		/// <summary>
		/// Filled on the watcher thread and drained by FetchAvailableAlbumArt, so every access goes
		/// through _itcFileLock.
		/// </summary>
		private readonly HashSet<IFilePath> _discoveredItcFiles = new HashSet<IFilePath>();
		private readonly object _itcFileLock = new object();
		/// <summary>
		/// Set when the last automation pass could not finish, so the next start of the player
		/// process retries the fetch.
		/// </summary>
		private bool _waitingForItunes;

		public event System.EventHandler<AlbumArtAddedEventArgs> AlbumArtAdded;


		public AlbumArtFetcher(DataSourceLoader dataSourceLoader) {
			_dataSourceLoader = dataSourceLoader;
		}

		/// <summary>
		/// Calling this again disposes the previous watcher before creating a new one. The process
		/// watcher is created anew each time and is never unsubscribed.
		/// </summary>
		public void MonitorForNewAlbumArt() {
			if (_albumArtWatcher != null) {
				_albumArtWatcher.Dispose();
			}

			var iTunesLibraryFolder = ITunesPreferenceReader.GetiTunesLibraryFolder();
			if (iTunesLibraryFolder.Exists) {
				// The pattern ends in "*" so variants of the .itc extension are matched too. The
				// first argument is passed as true.
				_albumArtWatcher = iTunesLibraryFolder.WatchFolder(true, "*.itc*");
				_albumArtWatcher.Created += NewAlbumArtArrived;
				_albumArtWatcher.EnableRaisingEvents = true;
			}

			var processWatcher = ProcessWatcher.ProcessWatcherForApp("iTunes.exe");
			processWatcher.Started += ItunesAvailable;
		}

		void ItunesAvailable(object o, System.EventArgs eventArgs) {
			LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "iTunes has been started");
			if (_waitingForItunes) {
				FetchAvailableAlbumArt();
			}
		}

		private void NewAlbumArtArrived(object o, FileSystemEventArgs eventArgs) {
			LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG, "New iTunes album art has arrived");
			if (eventArgs.ChangeType == WatcherChangeTypes.Created || eventArgs.ChangeType == WatcherChangeTypes.Changed) {
				var fullPath = new FullPath(eventArgs.FullPath);
				// A file can be gone by the time the event is handled. Only paths still present
				// are queued.
				if (fullPath.IsFileExists) {
					var itcFilePath = new FilePath(eventArgs.FullPath);
					lock (_itcFileLock) {
						_discoveredItcFiles.Add(itcFilePath);
					}
				}
			}
		}

		/// <summary>
		/// A null album list means every album in the library. Track IDs from both the .itc pass
		/// and the automation pass are merged into one AlbumArtAdded event, raised only when at
		/// least one ID was found.
		/// </summary>
		public void FetchAvailableAlbumArt(IEnumerable<IMusicAlbum> albums = null) {
			var iTunesDataSource = _dataSourceLoader.ITunesDataSource;

			// If there are no albums to process, assume all albums
			if (albums == null) {
				albums = iTunesDataSource.Library.GetMediaItems<IMusicAlbum>();
			}
			// Copied into a set so albums covered by .itc files can be removed before the
			// automation pass.
			var albumsHashSet = new HashSet<IMusicAlbum>(albums);

			// Describe all the ways in which this process might surface new track IDs that have new art.
			var eventArgs = new AlbumArtAddedEventArgs(new HashSet<long>());

			var albumArtCacheManager = new ITunesAlbumArtCacheManager(MediaSyncConstantFolders.UserMediaSyncArtCache, (IMusicLibrary)_dataSourceLoader.ITunesDataSource.Library);

			// First process iTunes AAC, AAC bonus, and Movie ITC files.
			// Note: There is no way to verify that this process was able to get all available art since there is no
			// way to determine how many total tracks there are given the file system alone.
			ProcessDiscoveredItcFiles(albumArtCacheManager, eventArgs, albumsHashSet);

			// Finally, process through any remaining tracks using the iTunes API. Note that it is possible
			// we have multiple handles to iTunes if the user has started it without our process knowing.
			if (albumsHashSet.Count > 0) {
				// ProcessAlbums returns false when the player is not running or the automation
				// pass failed. Retry waits for the next player start.
				_waitingForItunes = !albumArtCacheManager.ProcessAlbums(albumsHashSet);
			}

			// Manage reporting of new album art
			if (albumArtCacheManager.NewEmbeddedAlbumArtTrackIds.Count > 0) {
				eventArgs.TrackIds.UnionWith(new HashSet<long>(albumArtCacheManager.NewEmbeddedAlbumArtTrackIds));
			}
			if (albumArtCacheManager.NewNonEmbeddedAlbumArtTrackIds.Count > 0) {
				eventArgs.TrackIds.UnionWith(new HashSet<long>(albumArtCacheManager.NewNonEmbeddedAlbumArtTrackIds));
			}
			if (eventArgs.TrackIds.Count > 0) {
				this.Raise(AlbumArtAdded, eventArgs);
			}
		}

		/// <summary>
		/// Works on a snapshot taken under the lock, so new arrivals during caching are kept for
		/// the next run. Files that fail to cache stay queued.
		/// </summary>
		private void ProcessDiscoveredItcFiles(ITunesAlbumArtCacheManager albumArtCacheManager, AlbumArtAddedEventArgs eventArgs, HashSet<IMusicAlbum> albumsHashSet) {
			HashSet<IFilePath> itcFilesToProcess;
			lock (_itcFileLock) {
				itcFilesToProcess = new HashSet<IFilePath>(_discoveredItcFiles);
			}
			var filesSuccessfullyProcessed = new HashSet<IFilePath>();
			foreach (var itcFile in itcFilesToProcess) {
				IMusicTrack track;
				if (albumArtCacheManager.CacheItcFile(itcFile, out track)) {
					eventArgs.TrackIds.Add(track.Id.AsInt64);
					// An album with art from any of its tracks is dropped from the automation
					// pass.
					albumsHashSet.Remove(track.Album);
					filesSuccessfullyProcessed.Add(itcFile);
				}
			}
			lock (_itcFileLock) {
				foreach (var itcFile in filesSuccessfullyProcessed) {
					_discoveredItcFiles.Remove(itcFile);
				}
			}
		}

		#region implementation of IDisposable
		protected override void Dispose(bool disposing) {
			if (disposing && _albumArtWatcher != null) {
				_albumArtWatcher.Created -= NewAlbumArtArrived;
				_albumArtWatcher.Dispose();
				_albumArtWatcher = null;
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
