/*
 * Fills a MusicLibrary from the configured loader on a long-running task so the caller is not
 * blocked. LoadOriginalDataSource creates the library and starts the task. The worker reports
 * Start, copies tracks and then playlists into the library, and reports Complete, or Failed on a
 * DataSourceException. Added items go through a delayed notifier that batches them into
 * OnInitialLibraryChunkLoaded, which raises library structure change events. When the task ends,
 * or the source is disposed, the manual-reset handle is set so waiters are released, with the flag
 * saying whether the load counts as finished.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Library;
using Torrora.Media.Music;


namespace Torrora.Media.Source.Music
{
    /// <summary>
    /// MusicDataSource class.
    /// </summary>
    public abstract class MusicDataSource : DataSource
    {
        #region Members

        /// <summary>
        /// Event to indicate when original load has either been manually cancelled or has finished/failed.
        /// Used to keep the media library working while the system awaits the watch to finish.
        /// </summary>
        protected EventWaitHandle _waitForOriginalLoad = new EventWaitHandle( false, EventResetMode.ManualReset );

        /// <summary>
        /// Set before _waitForOriginalLoad is signalled, so a waiter released by the handle reads
        /// the final value.
        /// </summary>
        protected bool _isOriginalLoadCompleteOrFailed;
        #endregion
        
        #region Protected Methods

        protected void LoadStreamingDataSource( CancellationToken cancellationToken )
        {
            // Create a new music library.
            _library = new MusicLibrary( GetLibraryId() );

            // Only perform original load if the source is enabled.
            if (!IsDisabled) // This should not happen, as we would not even attempt a load if the app is disabled from the start
            {
                // The token goes to the task and to the worker, which polls it between tracks.
                var loadLibraryTask = new Task( () => LoadDataSourceWorker( cancellationToken ), cancellationToken, TaskCreationOptions.LongRunning );
                // Because it gets the same token, this continuation is also cancelled if the token
                // fires before it starts. Dispose sets the handle as well.
                loadLibraryTask.ContinueWith( ReleaseLibraryChangeEvents, cancellationToken );
                RunLoadStreamingDataSourceTask( loadLibraryTask );
            }
        }

        private void ReleaseLibraryChangeEvents( Task loadOriginalTask )
        {
            // A faulted task also yields true, because only cancellation or disposal makes it
            // false; DataSourceExceptions are caught in the worker, so they never fault the task.
            _isOriginalLoadCompleteOrFailed = !loadOriginalTask.IsCanceled && !IsDisposed;
            _waitForOriginalLoad.Set();
        }

        protected virtual IntegerLibraryId GetLibraryId()
        {
            // Subclasses can override this; the base id is 0.
            return new IntegerLibraryId(0);
        }

        protected override void LoadOriginalDataSource()
        {
            try
            {
                LoadStreamingDataSource( _activeLoadCancellationTokenSource.Token );
                // With the base RunLoadStreamingDataSourceTask, the load has only been started
                // here. This check sees cancellation requested up to this point, not the load's
                // result.
                if (_activeLoadCancellationTokenSource.Token.IsCancellationRequested || _activeLoadCancellationTokenSource.IsCancellationRequested)
                    throw new DataSourceLoadCancelledException();
            }
            catch (DataSourceException dsException)
            {
                // Logged and reported as Failed, then rethrown so the caller still sees the
                // failure.
                LogManager.FENRETOLogger.WriteExceptionToLog(dsException, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                LibraryLoadStatusUpdate( this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed) );
                throw;
            }
        }

        /// <summary>
        /// Given the configured data-source loader (iTunesXmlDataSourceLoader), start the library population.
        /// </summary>
        /// <param name="loadLibraryTask"></param>
        protected virtual void RunLoadStreamingDataSourceTask( Task loadLibraryTask )
        {
            // Subclasses may override this to schedule the task differently; the load does not
            // begin until the task is started.
            loadLibraryTask.Start();
        }

        protected virtual void OnInitialLibraryChunkLoading( IEnumerable<IMusicTrack> newTracks, IEnumerable<IMusicPlaylist> playlists )
        {

        }

        protected void OnInitialLibraryChunkLoaded( IEnumerable<IMusicTrack> newTracks, IEnumerable<IMusicPlaylist> playlists, bool isFlush )
        {
            // The subclass hook runs before listeners are told about the chunk.
            OnInitialLibraryChunkLoading( newTracks, playlists );

            var libChange = new LibraryStructureChangeEventArgs();
            libChange.DetectedItemsChanges = new ItemsStructureChange();
            // For example, three tracks and one playlist give three added items, no removed items
            // and one ListAdded entry.
            libChange.DetectedItemsChanges.AddedItems = new HashSet<IDiscreteMediaItem>( newTracks );
            libChange.DetectedItemsChanges.RemovedItems = new HashSet<IDiscreteMediaItem>();

            foreach (var musicPlaylist in playlists)
            {
                var libSubChange = new ListStructureChange {ListId = musicPlaylist.Id, ChangeType = ListChangeType.ListAdded};
                libChange.DetectedListChanges.Add( libSubChange );
            }

            RaiseLibraryStructureChanged( libChange );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Thread method that runs the population
        /// </summary>
        private void LoadDataSourceWorker( CancellationToken token )
        {
            // Start is reported before the try block, so it is sent even when population later
            // fails.
            LibraryLoadStatusUpdate( this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Start) );
            try // data source exceptions are caught and reported here.
            {
                PopulateDataSourceLibrary(token);
                // Population returns early on cancellation, so this is where a cancelled load
                // becomes an exception.
                if (token.IsCancellationRequested || _activeLoadCancellationTokenSource.IsCancellationRequested)
                    throw new DataSourceLoadCancelledException();

                DataSourceLoadedFromLoader();
                LibraryLoadStatusUpdate( this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Complete) );
            }
            catch (DataSourceException dsex)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(dsex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                LibraryLoadStatusUpdate( this, new LibraryLoadProgressEventArgs(0, LibraryLoadProgress.Failed) );
            }
        }

        private void PopulateDataSourceLibrary(CancellationToken token)
        {
            // The library cast holds because LoadStreamingDataSource assigns a MusicLibrary before
            // starting this task.
            var dataSourceTyped = (IMusicDataSourceLoader) _dataSourceLoader;
            // Typed library for adding tracks is fastest.
            var musicLibrary = ( MusicLibrary )_library;

            // Batching and delaying the notifications of newly added tracks and playlists.
            var delayed = new AddedItemsNotifierByDelay<IMusicTrack, IMusicPlaylist>( OnInitialLibraryChunkLoaded, 1000, 80 );
            delayed.ForceNotify();

            using (var notifer = dataSourceTyped.GetLibraryBuilder())
            {
                foreach (var track in notifer.Tracks)
                {
                    // Returning here skips Flush and OnInitialLibraryLoaded; the caller then
                    // raises the cancellation exception.
                    if (token.IsCancellationRequested)
                        return;

                    musicLibrary.AddTrack( ( MusicTrack )track );
                    delayed.Add( track, null );
                }
                foreach (var pl in notifer.Playlists)
                {
                    // Only concrete MusicPlaylist instances get a location generated before being
                    // added.
                    var mip = pl as MusicPlaylist;
                    if (null != mip)
                        mip.GenerateLocation();
                    musicLibrary.AddPlaylist( pl );
                    delayed.Add( null, pl );
                }

                // Pushes any still-batched items before the loaded hook runs.
                delayed.Flush();
                OnInitialLibraryLoaded();
            }
        }

        protected virtual void OnInitialLibraryLoaded()
        {
        }

        #endregion
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                // Clearing the flag before setting the handle means waiters released by disposal
                // never see the load as finished.
                _isOriginalLoadCompleteOrFailed = false;
                _waitForOriginalLoad.Set();
            }

            base.Dispose( disposing );
        }
    }
}
