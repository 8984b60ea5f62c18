/*
 * An abstract sync service that lets a user add, update and remove folder lists in the active data
 * source's library and select file items from those lists for syncing to a device. Add and remove
 * run as background tasks, and their progress is reported through the AddList and RemoveList
 * started and finished events; updates run inline and raise ListSharingChanged. Most operations
 * use the controller proxy when one exists and otherwise fall back to the library of
 * ActiveDataSource. When neither is present they return null or an empty list. Selecting or
 * deselecting a list also checks or unchecks each of its file items in the shared
 * _touchedMediaItems set before the base class handles the change. Subclasses supply the
 * synchronizer, the transform broker refresh, the optimization setting and the per-item support
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Practices.Unity;
using Torrora.Application.Logging;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Services.Configuration;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Tasks;
using CalneVio.Services.Util;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.FileSystem;
using Torrora.Media.Format;
using Torrora.Media.Images;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Sync.Listener;
using Torrora.Media.Sync.SyncControllers;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Destination;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Source;
using Torrora.Media.Sync.SyncSettings;
using Torrora.Media.Sync.Transform;
using Torrora.Media.Transport.IntegratedImport;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Represents a synchronization service capable of processing media items from file system data sources.
    /// </summary>
    public abstract class FsdsSyncService : FsdsService, IFsdsSyncService
    {
        /// <summary>
        /// Open to subclasses; the abstract RefreshTransformBroker is called each time a refresh
        /// completes, through OnRefreshComplete.
        /// </summary>
        protected ITransformBroker _transformBroker;
        /// <summary>
        /// Raised once per add attempt with the outcome. That happens after a validation failure,
        /// after a successful add, and from the task's exception handler, so listeners get a finish
        /// even when the operation throws.
        /// </summary>
        public event EventHandler<FsdsAddFolderResult> AddListFinished;
        public event EventHandler AddListStarted;
        public event EventHandler RemoveListStarted;
        public event EventHandler RemoveListFinished;
        public event EventHandler ListSharingChanged;

        #region Constructors

        internal FsdsSyncService(IUnityContainer container, ISyncControllerFactory controller,
            AccessorCachedTransactionFiles transactionFileCache, IImportPathHelper importPathHelper)
            : base(container, controller, transactionFileCache, importPathHelper)
        {
        }

        #endregion

        #region Convenience Properties

        /// <summary>
        /// A pass-through to the subclass's Get/SetOptimizationSetting with no caching, so each
        /// read asks the setting again.
        /// </summary>
        public bool IsOptimizationOn
        {
            get
            {
                return GetOptimizationSetting();
            }
            set
            {
                SetOptimizationSetting(value);
            }
        }

        #endregion

        #region Public / Abstract Methods

        protected abstract override ISynchronizer CreateSynchronizer();
        protected abstract void RefreshTransformBroker();
        protected abstract void InitializeOptimizationSetting();

        /// <summary>
        /// Returns null when there is no active data source or when its library is not an
        /// IFsdsLibrary.
        /// </summary>
        public FileInfoStatus GetFileInfoStatus()
        {
            DataSource activeDataSource = ActiveDataSource;
            if (activeDataSource != null)
            {
                IFsdsLibrary library = activeDataSource.Library as IFsdsLibrary;
                if (library != null)
                {
                    return library.GetFileInfoStatus();
                }
            }

            return null;
        }

        public override void DeselectItem(IMediaItem item, bool suppressEvents)
        {
            // A list stands for its file items, so each item is unchecked in _touchedMediaItems
            // before the base deselects the list itself.
            if( item is IFsdsList )
            {
                // Singular file id deselection
                var list = item as IFsdsList;
                foreach(IFsdsFileItem subItem in list.Items)
                {
                    _touchedMediaItems.UncheckItem(subItem);
                }
            }
            base.DeselectItem(item, suppressEvents);
        }

        public override void SelectItem(IMediaItem item, bool suppressEvents)
        {
            // Mirrors DeselectItem: the list's file items are checked one by one, then the base
            // selects the list.
            if(item is IFsdsList)
            {
                // file id selection
                var list = item as IFsdsList;
                foreach(IFsdsFileItem subItem in list.Items )
                {
                    _touchedMediaItems.CheckItem(subItem);
                }
            }
            base.SelectItem(item, suppressEvents);
        }

        /// <summary>
        /// Does not call the base implementation; the only work after a refresh is rebuilding the
        /// transform broker.
        /// </summary>
        protected override void OnRefreshComplete()
        {
            RefreshTransformBroker();
        }

        protected override void RefreshDestinationProvider(MediaSource mediaSource)
        {
            // With no valid destination, both the optimization setting and the base refresh are
            // skipped. Otherwise the setting is initialized before the base refresh runs.
            if (IsValidDestinationAvailable())
            {
                InitializeOptimizationSetting();
                base.RefreshDestinationProvider(mediaSource);
            }
        }

        #endregion

        #region Add List To Desktop Library

        /// <summary>
        /// Attempts to start the add list to desktop library operation asynchronously.
        ///
        /// If a valid add list operation is not already in progress then this action can
        /// be started asynchronously at the current time, otherwise it cannot.
        /// </summary>
        /// <param name="libraryFolder">The list to add.</param>
        /// <returns>True if the list could be queued for processing, false otherwise.</returns>
        public bool InitiateAddListToDesktopLibrary(ILibraryFolder libraryFolder, bool allowRemovableMedia)
        {
            // The started event is raised synchronously on the caller's thread before the task is
            // queued, so listeners see it before any finish event.
            OnAddListStarted();
            Task task = new Task("InitiateAddListToDesktopLibrary", LogManager.Logger);
            task.AddOperation(() => AddListToDesktopLibraryAndPublish(libraryFolder, allowRemovableMedia));
            // If the operation throws, this handler logs the exception and still raises
            // AddListFinished with a failure reason.
            task.ExceptionDelegate = OnFileItemAddException;
            task.RunOnThreadPool();
            // Returns true on every call; the real outcome arrives only through AddListFinished.
            return true;
        }

        #endregion

        #region Remove List From Desktop Library

        /// <summary>
        /// Initiates the process of removing a list from the desktop library.
        /// </summary>
        /// <param name="list">The list to be removed.</param>
        public void InitiateRemoveListFromDesktopLibrary(IFsdsList list)
        {
            OnRemoveListStarted();
            Task task = new Task("InitiateRemoveListFromDesktopLibrary", LogManager.Logger);
            task.AddOperation(() =>  RemoveListFromDesktopLibrary(list));
            // Only logs the exception. Unlike the add path, no failure result is published.
            task.ExceptionDelegate = OnFileItemRemoveException;
            task.RunOnThreadPool();
            // RemoveListFinished is tied to the task ending, not to RemoveListFromDesktopLibrary,
            // so it fires whether the removal succeeded or threw.
            task.WhenEnded(OnRemoveListFinished);
        }

        #endregion

        #region Update List In Desktop Library

        public void UpdateListInDesktopLibrary(ILibraryFolder libraryFolder)
        {
            // Runs synchronously on the caller's thread. With no FsdsLibrary this does nothing and
            // raises no event.
            IFsdsLibrary library = FsdsLibrary;
            if (library != null)
            {
                library.UpdateList(libraryFolder);
                OnListSharingChanged();
            }
        }

        #endregion

        #region Adding list Private Methods

        private void AddListToDesktopLibraryAndPublish(ILibraryFolder libraryFolder, bool allowRemoveableMedia)
        {
            // Validation runs first; only a result with no failure reason reaches the proxy or the
            // library, but every result is published at the end.
            FsdsAddFolderResult result = ValidateLibraryFolder( libraryFolder, allowRemoveableMedia );
            if( result.FailureReason == AddFolderFailureReason.None )
            {
                // The proxy takes precedence. The library is used directly only when the
                // controller has no FsdsSyncProxy.
                FsdsSyncProxy controllerProxy = ControllerProxy;
                if( controllerProxy != null )
                {
                    controllerProxy.AddValidatedListToDesktopLibrary(result);
                }
                else
                {
                    IFsdsLibrary library = FsdsLibrary;
                    if( library != null )
                    {
                        library.AddValidatedList(result);
                    }
                }
            }

            // Raised on every path, including validation failures and the case where neither proxy
            // nor library exists, so AddListFinished always follows AddListStarted unless the
            // operation throws.
            OnAddListComplete(result);
        }

        /// <summary>
        /// Validates a library folder against the underlying library.
        /// </summary>
        /// <param name="libraryFolder">The library folder to validate.</param>
        /// <param name="allowRemovableMedia">If true, removable media will be allowed; otherwise it results in an error.</param>
        /// <returns>The result of validation.</returns>
        public FsdsAddFolderResult ValidateLibraryFolder(ILibraryFolder libraryFolder, bool allowRemovableMedia)
        {
            // RemovableMedia is the only failure reason that can be waived, and only when
            // allowRemovableMedia is true.
            AddFolderFailureReason validationResult = IsValidMediaFolder(libraryFolder);
            // For example, InvalidFolder is rejected here, and so is RemovableMedia with
            // allowRemovableMedia false. RemovableMedia with allowRemovableMedia true falls
            // through to the library check below.
            if( ( validationResult != AddFolderFailureReason.None && 
                  validationResult != AddFolderFailureReason.RemovableMedia ) ||
                ( validationResult == AddFolderFailureReason.RemovableMedia &&
                  allowRemovableMedia == false ) )
            {
                return new FsdsAddFolderResult( validationResult, libraryFolder.OriginalPath );
            }

            // A folder that passes the local checks is validated again by the library, which
            // produces the result actually returned.
            IFsdsLibrary library = FsdsLibrary;
            if( library != null )
            {
                FsdsAddFolderResult addFolderResult = library.ValidateFolder( libraryFolder );
                return addFolderResult;
            }

            // Reaching this point means the folder passed the local checks but no FsdsLibrary was
            // available.
            return new FsdsAddFolderResult(AddFolderFailureReason.InternalError, libraryFolder.OriginalPath);
        }

        private void OnAddListComplete(FsdsAddFolderResult result)
        {
            Eventer.Raise(this, AddListFinished, result);
        }

        private bool OnFileItemAddException(Exception exception)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(exception, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            // InvalidFolder is the default for any exception; only PathTooLongException maps to a
            // more specific reason. The folder path is not available here, so String.Empty is
            // reported.
            AddFolderFailureReason result = AddFolderFailureReason.InvalidFolder;
            if( exception is PathTooLongException )
            {
                result = AddFolderFailureReason.PathTooLong;
            }
            OnAddListComplete( new FsdsAddFolderResult(result, String.Empty) );
            return false;
        }

        private bool OnFileItemRemoveException(Exception exception)
        {
            LogManager.FENRETOLogger.WriteExceptionToLog(exception, Torrora.Application.Utilities.Constants.LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
            return false;
        }

        private void OnAddListStarted()
        {
            Eventer.Raise(this, AddListStarted);
        }

        private void OnRemoveListStarted()
        {
            Eventer.Raise(this, RemoveListStarted);
        }

        private void OnRemoveListFinished()
        {
            Eventer.Raise(this, RemoveListFinished);
        }

        private void OnListSharingChanged()
        {
            Eventer.Raise(this, ListSharingChanged);
        }

        #endregion

        #region Remove List From Desktop Library Private Methods

        /// <summary>
        /// Removes a list from the desktop library.
        /// </summary>
        /// <param name="list">The list to be removed from the library.</param>
        public void RemoveListFromDesktopLibrary(IFsdsList list)
        {
            // The proxy path also unchecks the list's items and recalculates the warning flag. The
            // library-only fallback does neither.
            FsdsSyncProxy controllerProxy = ControllerProxy;
            if (controllerProxy != null)
            {
                controllerProxy.RemoveListFromDesktopLibrary(list);

                // Uncheck all media (no need to check if it is appropriate, unless is only way to remove a list)
                foreach (IFsdsFileItem item in list.Items)
                {
                    _touchedMediaItems.UncheckItem(item);
                }
                // Recalculated after the items are unchecked, because removing the list may leave
                // nothing selected.
                UpdateNothingToSyncWarningFlag();
            }
            else
            {
                IFsdsLibrary library = FsdsLibrary;
                if (library != null)
                {
                    library.RemoveList(list);
                }
            }
        }

        #endregion

        protected override void DeleteMedia(IGallaViaDriveInfo drive)
        {
            // Managed media is cleared with the transaction file cache first, then the base
            // deletion runs on the same drive.
            DeviceMediaCleaner mediaCleaner = new DeviceMediaCleaner(_transactionFileCache);
            mediaCleaner.ClearManagedMedia(drive, _mediaSource);
            base.DeleteMedia(drive);
        }

        protected override void UpdateNothingToSyncWarningFlag()
        {
            // The warning is raised only when there are no items for sync and zero selected file
            // items. GetSelectedItems returns an empty list without a proxy, which counts as zero.
            WarnIfNothingToSync = !HasItemsForSync && GetSelectedItems().Count == 0;
        }

        public IList<IFsdsFileItem> GetSelectedItems()
        {
            // Falls back to an empty read-only list when the controller has no FsdsSyncProxy.
            FsdsSyncProxy proxy = ControllerProxy;
            if( proxy != null )
            {
                return proxy.GetSelectedItems<IFsdsFileItem>();
            }

            return ReadOnlyList<IFsdsFileItem>.Empty;
        }

        public IList<IFsdsList> GetSelectedLists()
        {
            FsdsSyncProxy proxy = ControllerProxy;
            if( proxy != null )
            {
                return proxy.GetSelectedItems<IFsdsList>();
            }

            return ReadOnlyList<IFsdsList>.Empty;
        }


        /// <summary>
        /// Same fallback as GetSelectedItems, scoped to the file items of one list.
        /// </summary>
        public IList<IFsdsFileItem> GetSelectedFileItemsInList(IFsdsList list)
        {
            FsdsSyncProxy proxy = ControllerProxy;
            if (proxy != null)
            {
                return proxy.GetSelectedFileItemsInList(list);
            }

            return ReadOnlyList<IFsdsFileItem>.Empty;
        }

        /// <summary>
        /// Returns a new, possibly empty list. It is filled only when the controller proxy is a
        /// SyncControllerProxy and a device capability is known. Items are first filtered by the
        /// capability and then kept only if the proxy reports them compatible.
        /// </summary>
        public virtual IList<IFsdsFileItem> GetFileItems(IFsdsList list)
        {
            IList<IFsdsFileItem> result = new List<IFsdsFileItem>();
            SyncControllerProxy proxy = ControllerProxy as SyncControllerProxy;
            if (proxy != null)
            {
                DeviceCapability deviceCapability = GetDeviceCapability();
                if (deviceCapability != null)
                {
                    IList<IFsdsFileItem> fileItems = FsdsFilteredFileItems.GetAllFileItems(list, deviceCapability);
                    foreach (IFsdsFileItem fileItem in fileItems)
                    {
                        if (proxy.IsCompatible(fileItem))
                        {
                            result.Add(fileItem);
                        }
                    }
                }
            }
            return result;
        }

        #region IFsdsService

        protected override ISyncSourceProvider CreateSourceProvider(DataSource dataSource, SupportedTypes supportedTypes)
        {
            // The data source is wrapped in an FsdsSyncSelector, which becomes the selection side
            // of the desktop source provider.
            FsdsSyncSelector desktopSource = new FsdsSyncSelector(dataSource);
            return new DesktopSyncSourceProvider(desktopSource, dataSource, supportedTypes);
        }

        #endregion

        #region IFsdsSyncService

        public abstract override MediaItemStatus IsItemSupportedForSync(IFsdsFileItem fileItem);
        public abstract TransformRequired IsTransformRequired(IFsdsFileItem fileItem);

        /// <summary>
        /// Null whenever the controller's proxy is not an FsdsSyncProxy, which is the signal many
        /// methods here use to fall back to the library.
        /// </summary>
        protected virtual FsdsSyncProxy ControllerProxy
        {
            get
            {
                return Controller.Proxy as FsdsSyncProxy;
            }
        }

        /// <summary>
        /// Null when there is no active data source or its library does not implement IFsdsLibrary.
        /// </summary>
        private IFsdsLibrary FsdsLibrary
        {
            get
            {
                DataSource source = ActiveDataSource;
                if( source != null )
                {
                    return source.Library as IFsdsLibrary;
                }
                return null;
            }
        }

        #endregion
    }
}
