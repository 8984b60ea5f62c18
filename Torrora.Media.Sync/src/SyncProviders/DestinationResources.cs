/*
 * Holds every resource a sync destination needs: device, media source, caches and event manager,
 * plus content, compatibility, drive info, assigned paths, sync set, size provider and transaction
 * data. Subclasses fill these in through abstract hooks. InitializeDestinationResources runs them
 * in a fixed order: content, compatibility, transform broker, assigned paths, sync set, then size
 * provider, and later steps read what earlier ones set. Dispose disposes the built components, but
 * only drops its references to the shared file cache, transaction data and selection cache.
 */
using System;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncProviders
{
    public abstract class DestinationResources : DisposableBase, IDestinationSyncResources
    {
        private MediaSource _mediaSource;
        private IGallaViaInfo _device;
        private IDestinationSizeProvider _sizeProvider;
        private IContentCompatibility _compatibility;
        private IDriveInfo _driveInfo;
        private IDestinationContent _content;
        private IDestinationAssignedPaths _destinationAssignedPaths;
        private ISyncSet _syncSet;
        private ISyncTransactionDataAccess _transactionDataAccess;
        private IRecentInfoCache _selectionInfoCache;
        /// <summary>
        /// Shared with other users of the cache; Dispose clears this reference but does not dispose
        /// it.
        /// </summary>
        private AccessorCachedTransactionFiles _transactionFileCache;
        private readonly SyncEventManager _syncEventManager;
        private readonly bool _userWantsOptimization;

        #region constructor parameters

        public IGallaViaInfo Device
        {
            get { return _device; }
        }

        public MediaSource MediaSource
        {
            get { return _mediaSource; }
        }

        #endregion

        #region interface implementation

        public IContentCompatibility Compatibility
        {
            get { return _compatibility; }
            // Only subclasses set this, during the Initialize hooks.
            protected set { _compatibility = value; }
        }

        public IDriveInfo DriveInfo
        {
            get { return _driveInfo; }
            protected set { _driveInfo = value; }
        }

        public IDestinationSizeProvider SizeProvider
        {
            get { return _sizeProvider; }
            protected set { _sizeProvider = value; }
        }

        public IDestinationAssignedPaths DestinationAssignedPaths
        {
            get { return _destinationAssignedPaths; }
            protected set { _destinationAssignedPaths = value; }
        }

        public IDestinationContent DestinationContent
        {
            get { return _content; }
            protected set { _content = value; }
        }

        public ISyncSet SyncSet
        {
            get { return _syncSet; }
            protected set { _syncSet = value; }
        }

        public ISyncTransactionDataAccess TransactionDataAccess
        {
            get { return _transactionDataAccess; }
            protected set { _transactionDataAccess = value; }
        }

        #endregion

        protected AccessorCachedTransactionFiles TransactionFileCache
        {
            get { return _transactionFileCache; }
        }

        protected bool UserWantsOptimization
        {
            get { return _userWantsOptimization; }
        }

        protected SyncEventManager SyncEventManager
        {
            get { return _syncEventManager; }
        }

        internal IRecentInfoCache SelectionInfoCache
        {
            get { return _selectionInfoCache; }
        }

        /// <summary>
        /// DriveInfo is not set here. Subclasses must set it before InitializeDestinationResources,
        /// which reads it first.
        /// </summary>
        internal DestinationResources(IGallaViaInfo device,
                                      MediaSource mediaSource,
                                      IRecentInfoCache selectionInfoCache,
                                      AccessorCachedTransactionFiles transactionFileCache,
                                      SyncEventManager syncEventManager,
                                      bool userWantsOptimization)
        {
            _device = device;
            _mediaSource = mediaSource;
            _selectionInfoCache = selectionInfoCache;
            _transactionFileCache = transactionFileCache;
            _syncEventManager = syncEventManager;
            _userWantsOptimization = userWantsOptimization;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The content is disposed but, unlike the other components, its reference is kept.
                if (_content != null)
                {
                    _content.Dispose();
                }

                if (_sizeProvider != null)
                {
                    _sizeProvider.Dispose();
                    _sizeProvider = null;
                }

                if (_destinationAssignedPaths != null)
                {
                    _destinationAssignedPaths.Dispose();
                    _destinationAssignedPaths = null;
                }

                if (_compatibility != null)
                {
                    _compatibility.Dispose();
                    _compatibility = null;
                }

                // These references are cleared without being disposed.
                _transactionFileCache = null;
                _transactionDataAccess = null;
                _selectionInfoCache = null;

                if (_syncSet != null)
                {
                    _syncSet.Dispose();
                    _syncSet = null;
                }
            }

            base.Dispose(disposing);
        }

        protected abstract void InitializeContent(IntegerLibraryId id, IFolderPath settingsFolder, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue);

        protected abstract void InitializeCompatibility();

        protected abstract void InitializeSyncSet(ITransformBroker transformBroker);

        protected abstract void InitializeSizeProvider();

        /// <summary>
        /// For Picture and Video the application data folder is returned and driveInfo is not read.
        /// Any other source reads the drive's settings path, so driveInfo must not be null there.
        /// </summary>
        internal static IFolderPath GetSettingsFolder(MediaSource mediaSource, IDriveInfo driveInfo)
        {
            if (mediaSource == MediaSource.Picture || mediaSource == MediaSource.Video)
            {
                return MediaSyncConstantFolders.ApplicationData;
            }

            return driveInfo.MediaPaths.SettingsPath;
        }

        public virtual void InitializeDestinationResources(IntegerLibraryId id, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue)
        {
            // Reads DriveInfo, so for sources other than Picture and Video a subclass must have
            // set it by now.
            var settingsFolder = GetSettingsFolder(MediaSource, DriveInfo);
            InitializeContent(id, settingsFolder, getTransactionFileRemovalQueue);
            InitializeCompatibility();
            var transformBroker = GetTransformBroker();
            // Reads _driveInfo and _content, so it has to follow InitializeContent.
            // InitializeSyncSet runs after it and reads the assigned paths.
            InitializeDestinationAssignedPaths(id, transformBroker);
            InitializeSyncSet(transformBroker);
            // Runs last because size providers can read the content and the sync set built above.
            InitializeSizeProvider();
        }

        protected virtual ITransformBroker GetTransformBroker()
        {
            // The default broker is a NullTransformBroker; subclasses override this method to
            // supply another.
            return new NullTransformBroker();
        }

        protected void InitializeDestinationAssignedPaths(IntegerLibraryId id, ITransformBroker transformBroker)
        {
            _destinationAssignedPaths = new DestinationAssignedPaths(_driveInfo, _content, _mediaSource, id, transformBroker);
        }

        /// <summary>
        /// Builds the id from the media source and the device's Pin.
        /// </summary>
        protected IntegerLibraryId GetLibraryId(MediaSource mediaSource)
        {
            return LibraryIdGenerator.GetDeviceLibraryId(mediaSource, _device.Pin);
        }

        /// <summary>
        /// Throws for Picture and Video, for example when given MediaSource.Picture. Import code
        /// gets its path through ImportResourceHelper with the import folder, or passes PictureSync
        /// or VideoSync, which reach LibraryFilePathHelper.
        /// </summary>
        protected virtual IFilePath GetTransactionFilePath(MediaSource mediaSource, IntegerLibraryId libraryId, IFolderPath settingsFolder)
        {
            if(mediaSource == MediaSource.Picture || mediaSource == MediaSource.Video)
            {
                throw new InvalidOperationException("You must provide an import folder to obtain TransactionFilePath MediaSource: " + mediaSource);
            }

            return LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder);
        }
    }
}
