using System;
using System.IO;
using Torrora.Media.Source.TLE;
using Torrora.Media.Source.WindowsMedia;
using Torrora.Media.Preferences;

namespace Torrora.Media.Source
{
    /// <summary>
    /// Defines a media library data source.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The source.</value>
        MediaSource MediaSource { get; }

        /// <summary>
        /// Gets the library.
        /// </summary>
        /// <value>The library.</value>
        IMediaLibrary Library { get; }

        /// <summary>
        /// Gets the watcher.
        /// </summary>
        /// <value>The watcher.</value>
        IDataSourceChangeWatcher Watcher { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        bool IsDisposed { get; }

        /// <summary>
        /// This event should never be called except in
        /// the case of a WMP library file change,
        /// never in the case of a calculated change.
        /// </summary>
        event EventHandler<FileSystemEventArgs> LibraryChanged;

        /// <summary>
        /// Occurs when [library structure changed].
        /// </summary>
        event EventHandler<Torrora.Media.Library.LibraryStructureChangeEventArgs> LibraryStructureChanged;

        /// <summary>
        /// Disables this instance.
        /// </summary>
        void Disable();

        /// <summary>
        /// Saves the data source snapshot.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        void SaveDataSourceSnapshot(IDataSourceSnapshot snapshot);

        /// <summary>
        /// Occurs when [library load progress update].
        /// </summary>
        event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

        /// <summary>
        /// Loads the data source.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        void LoadDataSource(IDataSourceSnapshot snapshot);

        /// <summary>
        /// Declared again although the interface does not extend IDisposable.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// Start and Complete bracket a load, and LoadTrack reports progress for each track. Cancelled
    /// and Failed end a load that did not complete.
    /// </summary>
    public enum LibraryLoadProgress
    {
        /// <summary>
        /// Process has started
        /// </summary>
        Start,
        /// <summary>
        /// Process has been completed successfully
        /// </summary>
        Complete,
        /// <summary>
        /// Process Track
        /// </summary>
        LoadTrack,
        /// <summary>
        /// Process has been cancelled
        /// </summary>
        Cancelled,
        /// <summary>
        /// Process failed
        /// </summary>
        Failed,
        /// <summary>
        /// A loaded library is being updated (the device and remote sources), and the update is done.
        /// </summary>
        UpdateStarted,
        UpdateComplete,
        // The name the helper's media plug-in (CalneVioHelper.Media) uses.
        ProcessingCompleted = Complete,
        // Names the media sync engine's nodes (Torrora.Media.Sync) use: aliases, and the steps of a node's own loading.
        Starting = Start, IncrementalUpdateComplete = UpdateComplete, SrcRemoved = UpdateComplete + 1, GetRootDirectoryInfo, SyncDevice
    }

#if MEDIA_SOURCE_OWN_LIST_CHANGE_TYPE // an older copy of Torrora.Media.Library.ListChangeType, which is built
    /// <summary>
    /// Kind of change to a list, used when reporting structure changes between two loads of a
    /// library.
    /// </summary>
    public enum ListChangeType
    {
        NewList,
        ExistingList,
        RenamedList,
        RemovedList
    }
#endif

    /// <summary>
    /// ITUNES_COM_BUSY_FAILURE is kept apart from FAIL so a busy iTunes COM server can be told from
    /// other failures.
    /// </summary>
    public enum CacheStatus
    {
        SUCCESS,
        ITUNES_COM_BUSY_FAILURE,
        FAIL,
        CANCELLED,
        // Name the media sync engine (Torrora.Media.Sync) uses.
        Success = SUCCESS,
        // Names the media module (CalneVio.Media) uses.
        Completed = SUCCESS, Busy = ITUNES_COM_BUSY_FAILURE, Error = FAIL, Unknown = CANCELLED
    }

    /// <summary>
    /// Whether a library folder is being added or removed.
    /// </summary>
    internal enum FolderAddRemoveType
    {
        Add,
        Remove
    }

    /// <summary>
    /// Snapshot of a data source library.
    /// </summary>
    public interface IDataSourceSnapshot
    {
        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The source.</value>
        MediaSource Source { get; }

        /// <summary>
        /// Gets the snapshot file.
        /// </summary>
        /// <value>The snapshot file.</value>
        Torrora.Common.Filesystem.IFilePath SnapshotFile { get; }

        /// <summary>
        /// Gets a value indicating whether this object exists.
        /// </summary>
        /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
        bool Exists { get; }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns></returns>
        TLEReaderMetaResult Load();

        /// <summary>
        /// Loads this instance (the later data sources' form).
        /// </summary>
        TLEReaderMetaResult Load(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Saves the specified library.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <param name="source">The source.</param>
        void Save(Torrora.Media.Music.IMusicLibrary library, MediaSource source);
    }

    /// <summary>
    /// Updates file item info for lists and library folders.
    /// </summary>
    public interface IFsdsFileItemInfoUpdater : IDisposable
    {
        /// <summary>
        /// Waits for info task ended.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="taskNameSuffix">The task name suffix.</param>
        void WaitForInfoTaskEnded(IFsdsList list, string taskNameSuffix);

        /// <summary>
        /// Runs the set file item info task.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="delay">The delay.</param>
        void RunSetFileItemInfoTask(IFsdsList list, int delay);

        /// <summary>
        /// Gets the info task.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        CalneVio.Services.Tasks.Task GetInfoTask(IFsdsList list);

        /// <summary>
        /// Waits for info task ended.
        /// </summary>
        /// <param name="libraryFolder">The library folder.</param>
        /// <param name="taskNameSuffix">The task name suffix.</param>
        void WaitForInfoTaskEnded(ILibraryFolder libraryFolder, string taskNameSuffix);

        /// <summary>
        /// Cancels the info task.
        /// </summary>
        /// <param name="libraryFolder">The library folder.</param>
        void CancelInfoTask(ILibraryFolder libraryFolder);

        /// <summary>
        /// Updates the info on library load.
        /// </summary>
        /// <param name="mediaSource">The media source.</param>
        void UpdateInfoOnLibraryLoad(MediaSource mediaSource);

        /// <summary>
        /// Cancels the info task.
        /// </summary>
        /// <param name="list">The list.</param>
        void CancelInfoTask(IFsdsList list);

        /// <summary>
        /// Adds the info task.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="taskNameSuffix">The task name suffix.</param>
        void AddInfoTask(ILibraryFolder folder, string taskNameSuffix);

        /// <summary>
        /// Adds the info task.
        /// </summary>
        /// <param name="addedList">The added list.</param>
        /// <param name="setthumbnailtask">The setthumbnailtask.</param>
        void AddInfoTask(IFsdsList addedList, string setthumbnailtask);

        /// <summary>
        /// Gets the in progress file info status.
        /// </summary>
        /// <returns></returns>
        Torrora.Media.FileSystem.FileInfoStatus GetInProgressFileInfoStatus();

        /// <summary>
        /// Gets the expedited info task.
        /// </summary>
        /// <returns></returns>
        CalneVio.Services.Tasks.Task GetExpeditedInfoTask();

        /// <summary>
        /// Runs the expedited item info task.
        /// </summary>
        void RunExpeditedItemInfoTask();

        /// <summary>
        /// Waits for info tasks to end.
        /// </summary>
        /// <param name="taskNameSuffix">The task name suffix.</param>
        void WaitForInfoTasksToEnd(string taskNameSuffix);

        /// <summary>
        /// Adds the operation to info task.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="operation">The operation.</param>
        void AddOperationToInfoTask(IFsdsList list, CalneVio.Services.Tasks.Operation operation);

        /// <summary>
        /// Pauses all info tasks.
        /// </summary>
        void PauseAllInfoTasks();

        /// <summary>
        /// Resumes all info tasks.
        /// </summary>
        void ResumeAllInfoTasks();
    }

    /// <summary>
    /// Data Source Detector looks at local windows installation to
    /// determine if supported data source exists.
    /// </summary>
    public interface IDataSourceDetector : IDisposable
    {
        /// <summary>
        /// Status of data source install.
        /// </summary>
        DataSourceStatus Status { get; }

        /// <summary>
        /// Version of data source install.
        /// </summary>
        Torrora.Common.Utilities.VersionInfo Version { get; }

        /// <summary>
        /// Version of data source install as integer.
        /// </summary>
        int VersionAsInteger { get; }

        /// <summary>
        /// Some information about the library, if possible.
        /// </summary>
        LibraryInfo LibraryInfo { get; }

        /// <summary>
        /// Gets the supported types.
        /// </summary>
        /// <value>The supported types.</value>
        SupportedTypes SupportedTypes { get; }

        /// <summary>
        /// Initializes the library info.
        /// Note: This can be a time consuming operation.
        /// </summary>
        void InitializeLibraryInfo();

        /// <summary>
        /// Creates the data source.
        /// </summary>
        /// <returns></returns>
        DataSource CreateDataSource();
    }

    /// <summary>
    /// Reads a library from its data source. LoadLibrary takes a cancelable task so a long load can
    /// be stopped.
    /// </summary>
    public interface IDataSourceLoader : IDisposable
    {
        /// <summary>
        /// Loads the library.
        /// </summary>
        /// <returns></returns>
        IMediaItemProvider LoadLibrary(CalneVio.Services.Tasks.ICancelable task);

        /// <summary>
        /// Gets the library info.
        /// </summary>
        /// <returns></returns>
        LibraryInfo GetLibraryInfo();

        /// <summary>
        /// Occurs when [library load progress update].
        /// </summary>
        event EventHandler<LibraryLoadProgressEventArgs> LibraryLoadProgressUpdate;

        /// <summary>
        /// Gets the file path to the data source.
        /// </summary>
        /// <value>The data source location.</value>
        Torrora.Common.Filesystem.IFilePath DataSourceLocation { get; }
    }

#if MEDIA_SOURCE_OWN_CHANGE_DETECTOR // the same interface as Torrora.Media.ILibraryChangeDetector, which is built
    /// <summary>
    /// LibraryChangeDetector interface
    /// </summary>
    public interface ILibraryChangeDetector
    {
        /// <summary>
        /// Compares two loaded libraries and describes the structural changes between them as event
        /// arguments.
        /// </summary>
        LibraryStructureChangeEventArgs Diff(IMediaItemProvider oldLibrary, IMediaItemProvider newLibrary);
    }
#endif

    /// <summary>
    /// First inspection runs on a single loaded library. ApplyInspections then carries the results
    /// from an old provider over to a new one.
    /// </summary>
    public interface ILibraryModifier
    {
        /// <summary>
        /// Performs the first inspection.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="task">The task.</param>
        /// <returns>True if changes made, false if no changes made.</returns>
        bool PerformFirstInspection(IMediaItemProvider provider, CalneVio.Services.Tasks.ICancelable task);

        /// <summary>
        /// Applies the inspections.
        /// </summary>
        /// <param name="oldProvider">The old library.</param>
        /// <param name="newProvider">The new library.</param>
        /// <returns></returns>
        bool ApplyInspections(IMediaItemProvider oldProvider, IMediaItemProvider newProvider);
    }
}
