/*
 * Wraps an iTunes library as a data source. It loads the library through the injected loader
 * inside a Task registered in _activeLoadTasks, so cancelling that group reaches the loader, and
 * reports progress as Start followed by Complete or Failed. Whenever the watcher signals a change,
 * it reloads the library and compares it with the previous one. Album art caching runs on a
 * separate worker whose progress and completion are republished through static events shared by
 * every instance, and a successful cache run triggers the same reload path.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks;
using CalneVio.Services.Tasks.Exceptions;
using IMusicPlaylist=Torrora.Media.Music.IMusicPlaylist;
using IMusicTrack=Torrora.Media.Music.IMusicTrack;

namespace Torrora.Media.Source.iTunes
{
	using Music = Torrora.Media.Music;

	/// <summary>
	/// Represents iTunes as a Datasource.
	/// </summary>
	internal sealed class ITunesDataSource : DataSource, IITunesDataSource
	{
		/// <summary>
		/// Replaced on each BeginLoadingAlbumArt call; ArtCacheWorkerComplete drops completions
		/// while it is null.
		/// </summary>
		private ITunesArtCacheWorker _artCacheWorker;

		/// <summary>Raised whenever there's progress, if something is monitoring <see cref="_artCacheWorker"/>.</summary>
		public static event EventHandler<CacheProgressUpdateArgs> CacheProgressUpdate;

		/// <summary>Raised whenever the <see cref="_artCacheWorker"/> completes or is cancelled.</summary>
		public static event EventHandler<CacheWorkerEventArgs> CacheProgressCompleted;

		/// <summary>Raised before the cache worker begins to load art for the library.</summary>
		public static event EventHandler CacheProgressStarted;

		/// <summary>
		/// Subscribes to the watcher here, so change notifications are handled from the moment the
		/// watcher starts raising them; _needToSaveTle stays false until the first inspection sets
		/// it.
		/// </summary>
		internal ITunesDataSource(ILibraryChangeDetector changeDetector, ILibraryModifier modifier,
								  IDataSourceLoader loader, IDataSourceChangeWatcher watcher, IEventAggregator eventAggregator)
		{
			_eventAggregator = eventAggregator;
			_libraryChangeDetector = changeDetector;
			_libraryModifier = modifier;
			_libraryLoader = loader;
			_libraryWatcher = watcher;
			_eventLock = new object();
			_activeLoadTasks = new TaskGroup("Load_Library_Tasks_For_iTunes_DataSource");

			_needToSaveTle = false;

			_libraryWatcher.DataSourceChanged += OnLibraryChanged;
		}

		/// <summary>
		/// Gets the library for this <see cref="ITunesDataSource"/>, or attempts to load it, if it doesn't exist.
		/// </summary>
		/// <exception cref="DataSourceException">if an unexpected error prevents the library from being loaded, or it's not available</exception>
		public new Music.IMusicLibrary Library
		{
			get { return (Music.IMusicLibrary) base.Library; }
		}

		/// <summary>Gets the defined <see cref="MediaSource"/> for music.</summary>
		public override MediaSource MediaSource
		{
			get { return MediaSource.ITunes; }
		}

		protected override void LoadOriginalDataSource()
		{
			LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));

			// Load the data source
			try
			{
				// If loading throws, _library keeps its previous value, and the first inspection's
				// boolean result is kept in _needToSaveTle.
				_library = LoadLibraryUsingTask();
				// Inspect to detect changes.
				_needToSaveTle = _libraryModifier.PerformFirstInspection(_library, _activeLoadTasks);
				// Checked again after inspection, which also receives the task group, so a cancel
				// requested during inspection stops the load before DataSourceLoadedFromLoader
				// runs.
				if (_activeLoadTasks.IsCancelRequested)
					throw new DataSourceLoadCancelledException();

				DataSourceLoadedFromLoader();
				LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete));
			}
			catch (DataSourceException)
			{
				// Every DataSourceException raised above is reported as Failed and then rethrown
				// unchanged.
				LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed));
				throw;
			}
		}

		private static Music.IMusicLibrary GetLibraryResultFromTask(Task task)
		{
			try
			{
				// A task without an available result becomes DataSourceLoadFailureException, so
				// callers only deal with data source exceptions.
				return (Music.IMusicLibrary) task.Result;
			}
			catch (TaskResultStateException e)
			{
				throw new DataSourceLoadFailureException(e);
			}
		}

		private Music.IMusicLibrary LoadLibraryUsingTask()
		{
			Task loadLibraryTask = new Task("Load_iTunes_Library", LogManager.Logger);

			// The loader gets the task itself as its cancelable and stores the loaded library as
			// the task's result.
			loadLibraryTask.AddOperation(delegate
			{
				loadLibraryTask.Result = _libraryLoader.LoadLibrary(loadLibraryTask);
			});

			// Registered before Run so that a cancel on _activeLoadTasks reaches this task while
			// it loads.
			AddToActiveLoadTasks(loadLibraryTask);

			loadLibraryTask.Run();

			if (loadLibraryTask.IsCancelled)
				throw new DataSourceLoadCancelledException();

			_activeLoadTasks.RemoveTask(loadLibraryTask);

			return GetLibraryResultFromTask(loadLibraryTask);
		}

		public override IDataSourceChangeWatcher Watcher
		{
			get { return _libraryWatcher; }
		}

		protected override void OnLibraryChanged(object sender, EventArgs args)
		{
			// A disabled source ignores reload triggers from both the watcher and the art cache.
			if (IsDisabled)
				return;

			// Don't allow more than one event at a time since another event might kick in quickly.
			lock (_synchronizeUpdates)
			{
				LibraryLoadStatusUpdate(this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start));
				Music.IMusicLibrary oldLib = (Music.IMusicLibrary) _library;
				Music.IMusicLibrary library;
				try
				{
					// On DataSourceException the old library is kept, the exception is swallowed,
					// and no Complete or Failed status follows the Start above.
					_library = library = LoadLibraryUsingTask();
				}
				catch (DataSourceException)
				{
					return;
				}

				// Runs inside the lock, so concurrent reloads cannot interleave their comparisons.
				InspectAndNotify(oldLib, library);
			}
		}

		public IIdResolver<Music.IntegerTrackLocalId, IMusicTrack> GetXmlReadOnlyTracks()
		{
			// Builds a fresh snapshot on each call, so tracks loaded by later reloads are not seen
			// by an earlier resolver.
			return new TrackLocalIdResolverCache(Library);
		}

		private sealed class TrackLocalIdResolverCache : IIdResolver<Music.IntegerTrackLocalId, IMusicTrack>
		{
			private readonly Dictionary<Music.IntegerTrackLocalId, IMusicTrack> _idToTrackMap;

			public TrackLocalIdResolverCache(Music.IReadOnlyLibrarySimple library)
			{
				_idToTrackMap = new Dictionary<Music.IntegerTrackLocalId, IMusicTrack>();
				foreach (IMusicTrack track in library.Tracks)
				{
					// Dictionary.Add throws ArgumentException if two tracks share a local id.
					_idToTrackMap.Add(track.LocalId, track);
				}
			}

			public IMusicTrack Resolve(Music.IntegerTrackLocalId trackRef)
			{
				// Throws KeyNotFoundException for an unknown id, whereas TryResolve returns false.
				return _idToTrackMap[trackRef];
			}

			public bool TryResolve(Music.IntegerTrackLocalId trackId, out IMusicTrack track)
			{
				return _idToTrackMap.TryGetValue(trackId, out track);
			}
		}

		#region IITunesDataSource
		/// <summary>
		/// Queues a task to begin inspecting every <see cref="Music.IMusicTrack"/> in this datasource.
		/// </summary>
		public void BeginLoadingAlbumArt()
		{
			// Each call builds a new adapter and worker, and the handlers are attached before Run
			// so that no progress or completion is missed.
			IITunesAdapter itunesAdapter = new ITunesComAdapter(this);

			_artCacheWorker = new ITunesArtCacheWorker(itunesAdapter, Library);
			_artCacheWorker.ExceptionDelegate = AlbumArtImportException;
			_artCacheWorker.ReportProgress += ArtCacheWorkerReportProgress;
			_artCacheWorker.Complete += ArtCacheWorkerComplete;

			Eventer.Raise(this, CacheProgressStarted);

			_artCacheWorker.Run();
		}

		/// <summary>Invokes <see cref="CacheProgressCompleted"/> with <see cref="CacheStatus.FAIL"/> if an exception has occurred.</summary>
		/// <param name="exception">exception to pass</param>
		public bool AlbumArtImportException(Exception exception)
		{
			LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
			// Goes through ArtCacheWorkerComplete, so the FAIL is dropped once the worker is
			// cancelled.
			ArtCacheWorkerComplete(this, new CacheWorkerEventArgs(CacheStatus.FAIL, exception));
			return false;
		}

		public void OnSyncArtCacheWorkerComplete(object sender, CacheWorkerEventArgs e)
		{
			// if real art was cached
			if (e.Result == CacheStatus.SUCCESS)
				OnLibraryChanged(sender, e);

			// Only the COM-busy failure is forwarded here; any other failure raises nothing.
			if (e.Result == CacheStatus.ITUNES_COM_BUSY_FAILURE)
			{
				EventHandler<CacheWorkerEventArgs> complete = CacheProgressCompleted;
				if (complete != null)
					complete(this, e);
			}
		}

		/// <summary>Invokes <see cref="CacheProgressCompleted"/>.</summary>
		public void ArtCacheWorkerComplete(object sender, CacheWorkerEventArgs e)
		{
			if (_artCacheWorker == null || _artCacheWorker.IsCancelled)
				return;

			EventHandler<CacheWorkerEventArgs> complete = CacheProgressCompleted;
			if (complete != null)
			{
				// The reload only happens when CacheProgressCompleted has subscribers; with none,
				// newly cached art does not reload the library.
				if (e.Result == CacheStatus.SUCCESS)
					OnLibraryChanged(sender, e);

				complete(this, e);
			}
		}

		/// <summary>Invokes <see cref="CacheProgressUpdate"/>.</summary>
		public void ArtCacheWorkerReportProgress(object sender, CacheProgressUpdateArgs e)
		{
			EventHandler<CacheProgressUpdateArgs> progress = CacheProgressUpdate;
			if (progress != null)
				progress(this, e);
		}

		public void CancelLoadingAlbumArt()
		{
			// With no worker yet, one is built for the current Library so the cancel has a target;
			// a worker that has already ended is left alone.
			if (_artCacheWorker == null)
			{
				IITunesAdapter itunesAdapter = new ITunesComAdapter(this);
				_artCacheWorker = new ITunesArtCacheWorker(itunesAdapter, Library);
			}

			if (!_artCacheWorker.IsEnded)
				_artCacheWorker.Cancel();
		}

		bool IDataSource.IsDisposed
		{
			get { return base.IsDisposed; }
		}
		#endregion IITunesDataSource
	}
}
