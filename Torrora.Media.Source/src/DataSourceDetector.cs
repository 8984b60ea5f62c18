/*
 * Detects a data source and builds it in a fixed order. Derived classes set `_status`, `_version`
 * and `_supportedTypes` in their constructors. `InitializeLibraryInfo` and `CreateDataSource` do
 * work only while `_status` is `VersionSupported`, and they call the abstract hooks to fill the
 * protected fields. `CreateDataSource` then passes those fields to `ConstructDataSource`. A
 * `DataSourceUnavailableException` from any hook lowers the status to `SupportedButUnavailable`,
 * so later calls skip their work or throw. Disposal releases the watcher and loader that the hooks
 * created.
 */
using Microsoft.Practices.Composite.Events;
using Torrora.Application.Utilities.Constants;
using Torrora.Application.Logging;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Source
{
    /// <summary>
    /// This class cannot be instantiated since the library info and supported type
    /// properties are set here.  This causes weird bugs when the base class is the
    /// generic type and it is used as that type instead of the derived type.
    /// </summary>
    public abstract class DataSourceDetector : DisposableBase,
        IDataSourceDetector
    {
        /// <summary>
        /// Filled by the `Initialize*` hooks while `CreateDataSource` runs, then handed as a set to
        /// `ConstructDataSource`.
        /// </summary>
        protected ILibraryChangeDetector _libraryChangeDetector;
        protected LibraryInfo _libraryInfo;
        protected IDataSourceLoader _libraryLoader;
        protected ILibraryModifier _libraryModifier;
        protected IDataSourceChangeWatcher _libraryWatcher;
        /// <summary>
        /// Gate for both public methods. Only `VersionSupported` lets them work, and either method
        /// lowers it to `SupportedButUnavailable` on a `DataSourceUnavailableException`, which
        /// makes every later `CreateDataSource` call throw `InvalidOperationException`.
        /// </summary>
        protected DataSourceStatus _status;
        protected SupportedTypes _supportedTypes;
        protected VersionInfo _version;
        protected IEventAggregator _eventAggregator;

        public abstract int VersionAsInteger { get; }

        public virtual DataSourceStatus Status
        {
            get { return _status; }
        }

        public virtual VersionInfo Version
        {
            get { return _version; }
        }

        public virtual LibraryInfo LibraryInfo
        {
            get { return _libraryInfo; }
        }

        public virtual SupportedTypes SupportedTypes
        {
            get { return _supportedTypes; }
        }

        #region Methods

        /// <summary>
        /// Always replaces `_libraryInfo` with an empty `LibraryInfo` first. When the status is not
        /// `VersionSupported`, or the hook fails, callers therefore get a non-null empty info
        /// instead of an earlier one.
        /// </summary>
        public virtual void InitializeLibraryInfo()
        {
            Validate.NotDisposed(this);
            _libraryInfo = new LibraryInfo();
            if (_status == DataSourceStatus.VersionSupported)
            {
                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                                            "Getting library info...");
                try
                {
                    // The hook is expected to replace `_libraryInfo` with the source's real info
                    // before the track count is logged below.
                    InitializeSourceLibraryInfo();
                }
                catch (DataSourceUnavailableException exc)
                {
                    // Here the failure is logged and swallowed, unlike in `CreateDataSource`,
                    // which rethrows; the return also skips the debug line with the track count.
                    _status = DataSourceStatus.SupportedButUnavailable;
                    LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_DATASOURCE_ATTACH_ERROR);
                    return;
                }

                LogManager.FENRETOLogger.WriteToLog(LogConstants.LOG_ID_UBER_DEBUG,
                                            "Info includes #tracks = " + _libraryInfo.NumberOfTracks +
                                            ", Library ID = " +
                                            (_libraryInfo.IsLibraryIdAvailable()
                                                 ? _libraryInfo.LibraryId.ToString()
                                                 : "null"));
            }
        }

        /// <summary>
        /// Runs the four hooks in the order loader, watcher, modifier, change detector, then builds
        /// the data source from the fields they set.
        /// </summary>
        public virtual DataSource CreateDataSource()
        {
            Validate.NotDisposed(this);
            if (_status == DataSourceStatus.VersionSupported)
            {
                try
                {
                    InitializeLibraryLoader();
                    InitializeLibraryWatcher();
                    InitializeLibraryModifier();
                    InitializeLibraryChangeDetector();
                }
                catch (DataSourceUnavailableException exc)
                {
                    _status = DataSourceStatus.SupportedButUnavailable;
                    LogManager.FENRETOLogger.WriteExceptionToLog(exc, LogConstants.LOG_ID_DATASOURCE_ATTACH_ERROR);
                    // Rethrows with the original stack. The status is already lowered, so a retry
                    // reaches the `InvalidOperationException` below.
                    throw;
                }
                return ConstructDataSource(_libraryChangeDetector,
                                           _libraryModifier,
                                           _libraryLoader,
                                           _libraryWatcher);
            }
            // The message is the status name, for example "SupportedButUnavailable" after an
            // earlier failed attempt.
            throw new System.InvalidOperationException(_status.ToString());
        }

        protected abstract void InitializeSourceLibraryInfo();

        protected abstract void InitializeLibraryLoader();

        protected abstract void InitializeLibraryWatcher();

        protected abstract void InitializeLibraryModifier();

        protected abstract void InitializeLibraryChangeDetector();

        protected abstract DataSource ConstructDataSource(
            ILibraryChangeDetector changeDetector,
            ILibraryModifier modifier,
            IDataSourceLoader loader,
            IDataSourceChangeWatcher watcher);

        #endregion

        #region Disposable Pattern

        /// <summary>
        /// The watcher and loader are null-checked because `CreateDataSource` or
        /// `InitializeLibraryInfo` may never have run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_libraryWatcher != null)
                {
                    _libraryWatcher.Dispose();
                }
                if (_libraryLoader != null)
                {
                    _libraryLoader.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
