/*
 * Selects and opens where sync state for a device's media drive is stored, and sets up the content
 * and space measuring built on it. The base class opens one transaction file, found through the
 * virtual GetTransactionFilePath, and sizes the drive from the assigned paths. The music subclass
 * adds music compatibility and a music sync set. In collections mode it reads a shared per-device,
 * per-drive transaction file alongside the local one, seeding the shared file from the local file
 * when the shared one is missing.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Common;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders.Device.Destination;
using Torrora.Media.Sync.SyncProviders.Device.Destination.Music;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Factory;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.DataAccess;

namespace Torrora.Media.Sync.SyncProviders.Device
{
    /// <summary>
    /// Sync resources write to the device's current drive.
    /// </summary>
    public abstract class DestinationResourcesSync : DestinationResources
    {
        /// <summary>
        /// Every argument is passed to the base unchanged; only the drive is read here.
        /// </summary>
        internal DestinationResourcesSync(IGallaViaInfo device,
                                          MediaSource mediaSource,
                                          IRecentInfoCache selectionInfoCache,
                                          AccessorCachedTransactionFiles transactionFileCache,
                                          SyncEventManager syncEventManager,
                                            bool userWantsOptimization)
            : base(device, mediaSource, selectionInfoCache, transactionFileCache, syncEventManager, userWantsOptimization)
        {
            // The drive is fixed at construction; later drive changes are not seen.
            DriveInfo = Device.CurrentDrive;
        }

        /// <summary>
        /// The data access must be set before DestinationContent is built, because the content
        /// object is created from it. The transaction path comes from the virtual
        /// GetTransactionFilePath, so subclasses can redirect it without overriding this method.
        /// </summary>
        protected override void InitializeContent(IntegerLibraryId id, IFolderPath settingsFolder, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue)
        {
            TransactionDataAccess = TransactionFileCache.GetDataAccess<SyncTransactionDataAccess>(GetTransactionFilePath(MediaSource, id, settingsFolder), DriveInfo.RootFolderPathForMedia);
            DestinationContent = new DeviceMediaContent(TransactionDataAccess, Device.CurrentDrive, id, settingsFolder);
        }

        /// <summary>
        /// This relies on DestinationContent and SyncSet already being set, since both are handed
        /// to DeviceSpaceCalculator.
        /// </summary>
        protected override void InitializeSizeProvider()
        {
            var sizeOnDiskFactory = new SizeOnDiskFactory();
            var sizeOnDiskCalculator = sizeOnDiskFactory.Create(DestinationAssignedPaths, new DefaultFileSizeCalculator());
            
            // The size calculator measures on-disk size through the assigned paths, since this can
            // differ from the file length.
            SizeProvider = new DeviceSpaceCalculator(DriveInfo, DestinationContent, SyncSet, true, sizeOnDiskCalculator, DestinationAssignedPaths);
            // The calculator is registered with the same SyncEventManager that was given to the
            // constructor.
            SizeProvider.RegisterEventManager(SyncEventManager);
        }
    }

    /// <summary>
    /// Music sync, which can keep its transaction state in the collections cache instead of only
    /// the settings folder.
    /// </summary>
    public class DestinationResourcesSyncMusic : DestinationResourcesSync
    {
        /// <summary>
        /// In collections mode the transaction file is shared in a per-device, per-drive cache
        /// instead of the settings folder.
        /// </summary>
        private readonly bool _isSyncCollectionsMode;

        /// <summary>
        /// The collections flag is stored here and checked each time content is initialized or a
        /// transaction path is resolved.
        /// </summary>
        internal DestinationResourcesSyncMusic(IGallaViaInfo device,
                                          MediaSource mediaSource,
                                          IRecentInfoCache selectionInfoCache,
                                          AccessorCachedTransactionFiles transactionFileCache,
                                          SyncEventManager syncEventManager,
                                            bool userWantsOptimization,
                                            bool isSyncCollectionsMode)
            : base(device, mediaSource, selectionInfoCache, transactionFileCache, syncEventManager, userWantsOptimization)
        {
            _isSyncCollectionsMode = isSyncCollectionsMode;
        }

        protected override void InitializeCompatibility()
        {
            // Compatibility rules are derived from the device's reported capability.
            Compatibility = new MusicMediaCompatibility(Device.Capability);
        }

        protected override void InitializeSyncSet(ITransformBroker transformBroker)
        {
            var musicSyncSetFactory = new MusicSyncSetFactory();
            // The music sync set is built over the same assigned paths that the size calculator
            // later uses.
            SyncSet = musicSyncSetFactory.Create(DestinationAssignedPaths);
        }

        protected override void InitializeContent(IntegerLibraryId libraryId, IFolderPath settingsFolder, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue)
        {
            if (_isSyncCollectionsMode)
            {
                // Two data accesses are opened: the shared collections file as the active data,
                // and the local library file in the settings folder.
                TransactionDataAccess = TransactionFileCache.GetDataAccess<SyncTransactionDataAccess>(GetTransactionFilePath(MediaSource, libraryId, settingsFolder), DriveInfo.RootFolderPathForMedia);
                // This local variable is separate from the TransactionDataAccess property; it
                // opens the settings-folder file, while the property holds the shared file.
                var transactionDataAccess = TransactionFileCache.GetDataAccess<SyncTransactionDataAccess>(LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder), DriveInfo.RootFolderPathForMedia);
                DestinationContent = new MusicCollectionsMediaContent(TransactionDataAccess, transactionDataAccess,
                                                                  Device.CurrentDrive, libraryId, settingsFolder);
            }
            else
            {
                // The base method calls the GetTransactionFilePath override, which outside
                // collections mode returns the settings-folder file.
                base.InitializeContent(libraryId, settingsFolder, getTransactionFileRemovalQueue);
            }
        }

        /// <summary>
        /// Resolving the path can create a file: in collections mode it may copy the local file
        /// into the cache before returning the cache path.
        /// </summary>
        protected override IFilePath GetTransactionFilePath(MediaSource mediaSource, IntegerLibraryId libraryId, IFolderPath settingsFolder)
        {
            if (_isSyncCollectionsMode)
            {
                // The drive is read from the device when the call is made, not from the DriveInfo
                // captured in the constructor.
                var drive = Device.CurrentDrive;
                // The cache folder name is the device PIN in hex plus the drive description, so
                // each drive of each device keeps its own file.
                var fenreto = MediaSyncConstantFolders.CollectionsFenretoCache.Combine(string.Format(@"{0:x}\{1}", Device.Pin, drive.GetDriveDescription()));

                var sharedCollectionsPath = LibraryFilePathHelper.GetLibraryFilePath(libraryId, fenreto);
                // On first use the local file is copied into the shared location; if neither
                // exists, the shared path is returned anyway.
                if (!sharedCollectionsPath.Exists)
                {
                    var localCollectionsPath = LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder);

                    // When the local file is also missing, nothing is copied.
                    if (localCollectionsPath.Exists)
                    {
                        StreamLocation source = new StreamLocation(localCollectionsPath, null);
                        FileLocation target = new FileLocation(sharedCollectionsPath);

                        // The copy runs here, before the shared path is returned to the caller
                        // that opens it.
                        var command = new CopyCommand(source, target, libraryId, new DataTransportConnectionManager());
                        command.Execute();
                    }
                }

                return sharedCollectionsPath;
            }
            // Outside collections mode, the file stays in the settings folder with no copying.
            return LibraryFilePathHelper.GetLibraryFilePath(libraryId, settingsFolder);
        }
    }
}
