/*
 * Loads a media data source's library through a task, then announces success on the event
 * aggregator or failure through DataSourceLoadFailed. The overload taking an IDataSource wraps the
 * work in a new parent task tied to a cancellation token. The other overload builds a child task
 * that passes the data source a snapshot for its media source and runs it. The field
 * _loadDataSourceTask links the running load to the exception callback and the catch blocks, which
 * use its cancel flag to tell a cancelled load from a real failure.
 */
#region Namespaces

using System;
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Tasks;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Source;
using Task = CalneVio.Services.Tasks.Task;

#endregion

namespace Torrora.Media.Sync
{
    public class DataSourceInitializer
    {
        /// <summary>
        /// Event raised on data source load failure
        /// </summary>
        public event EventHandler<MediaSourceEventArgs> DataSourceLoadFailed;
        private readonly IEventAggregator _eventAggregator;
        private Task _loadDataSourceTask;

        public DataSourceInitializer(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        private Task GetLoadDataSourceTask(MediaSource mediaSource, DataSource dataSource, IDataSourceSnapshot snapshot)
        {
            var loadLibraryTask = new Task("API_LOAD_DATASOURCE_" + mediaSource, LogManager.Logger);

            loadLibraryTask.AddOperation(() =>
                        {
                            dataSource.LoadDataSource(snapshot);
                        });

            // Cancelling the task calls Disable on the data source.
            loadLibraryTask.CancelDelegate =
                    delegate
                    {
                        dataSource.Disable();
                    };

            loadLibraryTask.ExceptionDelegate =
                    delegate(Exception e) { return true; };

            return loadLibraryTask;
        }

        /// <summary>
        /// Loads a node's data source (the node-based engine); cancelling the token cancels the load.
        /// </summary>
        public void LoadDataSource(IDataSource dataSource, MediaSource mediaSource, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            var parentTask = new Task("LoadDataSource", LogManager.Logger);
            // The registration cancels the parent task only while this load runs; disposing it at
            // the end stops later token cancellation from reaching the task.
            using (cancellationToken.Register(parentTask.Cancel))
            {
                // The cast requires the concrete DataSource type; any other IDataSource
                // implementation throws InvalidCastException here.
                LoadDataSource((DataSource)dataSource, mediaSource, parentTask);
            }
        }

        public void LoadDataSource(DataSource dataSource,
            MediaSource mediaSource, Task parentTask)
        {
            // Cleared first so that a failure raised before the new task is built, such as while
            // loading the snapshot, finds it null and is not reported as a load failure.
            _loadDataSourceTask = null;

            try
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                    "LoadDataSource: Started loading " + dataSource.MediaSource);

                DataSourceSnapshotManager dsManager = new DataSourceSnapshotManager();
                IDataSourceSnapshot snapshot = dsManager.LoadSnapshot(mediaSource);

                _loadDataSourceTask = GetLoadDataSourceTask(mediaSource, dataSource, snapshot);

                // Replaces the exception callback set in GetLoadDataSourceTask with one that logs
                // and decides based on whether cancellation was requested.
                _loadDataSourceTask.ExceptionDelegate = DataSourceFailedToLoad;

                parentTask.AddChild(_loadDataSourceTask);

                _loadDataSourceTask.Run();

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_DATASOURCE_LOAD_INFO,
                    "LoadDataSource: Finished");

                // Published only when Run returns normally; both catch paths skip it.
                _eventAggregator.GetEvent<SourceLoadedEvent>().Publish(mediaSource);
            }
            catch (DataSourceLoadCancelledException exception)
            {
                // A cancelled load is logged and swallowed, so callers see neither an exception
                // nor the loaded event.
                LogManager.FENRETOLogger.WriteExceptionToLog(exception,
                    LogConstants.LOG_ID_DATASOURCE_LOAD_CANCELLED);
            }
            catch (DataSourceException exception)
            {
                // A DataSourceException is raised to listeners and rethrown only when a task
                // exists and no cancel was requested; otherwise it is swallowed.
                if (_loadDataSourceTask != null &&
                        !_loadDataSourceTask.IsCancelRequested)
                {
                    Eventer.Raise(this, DataSourceLoadFailed,
                        new MediaSourceEventArgs(mediaSource));
                    LogManager.FENRETOLogger.WriteExceptionToLog(exception,
                        LogConstants.LOG_ID_LOAD_LIB_ERROR);
                    throw;
                }
            }
        }

        private bool DataSourceFailedToLoad(Exception exception)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(exception,
                    LogConstants.LOG_ID_UNHANDLED_EXCEPTION);

            // Returns true for any failure not caused by a cancel request, including when no task
            // has been assigned.
            return (_loadDataSourceTask == null
                    || !_loadDataSourceTask.IsCancelRequested);
        }
    }
}
