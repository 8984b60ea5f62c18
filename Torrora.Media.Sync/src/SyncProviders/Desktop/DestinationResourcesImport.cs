/*
 * Sets up the destination side for importing pictures or videos into a desktop folder. The
 * abstract base looks up an import-specific transaction file for the import path, builds desktop
 * content from it together with inactive transaction data, and measures space with a desktop
 * calculator. The picture and video subclasses fix the media source, build drive info from the
 * single import path in their constructors, and each chooses its own sync-set factory.
 * Compatibility is built from the transaction files of the device's ready drives for the matching
 * sync media source. The base InitializeDestinationResources calls these hooks in order: content
 * first, size provider last.
 */
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Common;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncProviders.Desktop.Destination;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using Torrora.Media.Sync.SyncSets.Components.Calculator.FileSize;
using Torrora.Media.Sync.SyncSets.Factory;

namespace Torrora.Media.Sync.SyncProviders.Desktop
{
    public abstract class DestinationResourcesImport : DestinationResources
    {
        /// <summary>
        /// Set once by the constructor and read only by InitializeContent, where it goes into the
        /// transaction file path.
        /// </summary>
        private IFolderPath _importPath;

        // It is crucial to use this property rather than the base one from within this class, since
        // it MUST represent the "device" transaction data access object used for importing.
        private ISyncTransactionDataAccess ActiveTransactionData
        {
            get { return TransactionDataAccess; }
        }

        internal DestinationResourcesImport(IGallaViaInfo device,
                                          MediaSource mediaSource,
                                          IRecentInfoCache selectionInfoCache,
                                          AccessorCachedTransactionFiles transactionFileCache,
                                          SyncEventManager syncEventManager,
                                          IFolderPath importPath,
                                            bool userWantsOptimization)
            : base(device, mediaSource, selectionInfoCache, transactionFileCache, syncEventManager, userWantsOptimization)
        {
            _importPath = importPath;
        }

        protected override void InitializeContent(IntegerLibraryId id, IFolderPath settingsFolder, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue)
        {
            // The data access comes from the shared cache as the import-specific type, keyed by a
            // path built from media source, library id, settings folder and import path. It is
            // passed null as its second argument, where GetDeviceTransactionFiles passes the
            // drive's media root. This line must run before the next one, which reads the active
            // file's path.
            TransactionDataAccess = TransactionFileCache.GetDataAccess<SyncTransactionDataAccessForImport>(ImportResourceHelper.GetTransactionFilePath(MediaSource, id, settingsFolder, _importPath), null);

            // Receives the cache, the library id, the settings folder and the active file's path;
            // the result is copied to a list when the content is built.
            var inactiveTransactionData = ImportResourceHelper.GetInactiveTransactionData(TransactionFileCache, id, settingsFolder, ActiveTransactionData.TransactionFilePath);
            DestinationContent = new DesktopMediaContent(TransactionDataAccess, inactiveTransactionData.ToList(), DriveInfo as DesktopDriveInfo, getTransactionFileRemovalQueue);
        }

        protected override void InitializeSizeProvider()
        {
            // Needs DriveInfo, DestinationContent and SyncSet to be set already, which holds
            // because the base runs this hook last.
            SizeProvider = new DesktopSpaceCalculator(DriveInfo, DestinationContent, SyncSet);
        }

        /// <summary>
        /// For each ready drive it works out a settings folder, a desktop library id and a
        /// transaction file path, then fetches that file from the cache using the drive's media
        /// root. It keeps only files with at least one synced item, counting existing ones. Drives
        /// that are not ready are skipped, so the result may be empty. Callers pass PictureSync or
        /// VideoSync, because the base GetTransactionFilePath throws for Picture and Video.
        /// </summary>
        protected IEnumerable<ISyncTransactionDataAccess> GetDeviceTransactionFiles(IGallaViaInfo driveProvider, MediaSource syncMediaSource)
        {
            IList<ISyncTransactionDataAccess> deviceTransactionFiles = new List<ISyncTransactionDataAccess>();

            foreach (var drive in driveProvider.Drives)
            {
                if(drive.IsReady)
                {
                    var settingsPath = GetSettingsFolder(syncMediaSource, drive);

                    // This id depends only on the media source, so it is the same for every drive.
                    var desktopLibraryId = LibraryIdGenerator.GetDesktopLibraryId(syncMediaSource);
                    var transactionFilePath = GetTransactionFilePath(syncMediaSource, desktopLibraryId, settingsPath);

                    var dataAccess = TransactionFileCache.GetDataAccess<SyncTransactionDataAccess>(transactionFilePath, drive.RootFolderPathForMedia);

                    if(dataAccess.GetSyncedItemCount(DataAccessPolicy.IncludeExisting) > 0)
                    {
                        deviceTransactionFiles.Add(dataAccess);
                    }
                }
            }

            return deviceTransactionFiles;
        }
    }

    public class DestinationResourcesImportPicture : DestinationResourcesImport
    {
        internal DestinationResourcesImportPicture(IGallaViaInfo device,
                                          IRecentInfoCache selectionInfoCache,
                                          AccessorCachedTransactionFiles transactionFileCache,
                                          SyncEventManager syncEventManager,
                                          IFolderPath pictureImportPath,
                                            bool userWantsOptimization)
            : base(device, MediaSource.Picture, selectionInfoCache, transactionFileCache, syncEventManager, pictureImportPath, userWantsOptimization)
        {
            // DriveInfo is set here, before InitializeDestinationResources runs, because
            // InitializeContent casts it to DesktopDriveInfo for the content.
            var pictureImportPaths = new MediaPaths(pictureImportPath);
            DriveInfo = new DesktopDriveInfo(pictureImportPaths);
        }

        protected override void InitializeCompatibility()
        {
            // Uses PictureSync instead of Picture: with Picture, GetTransactionFilePath would
            // throw.
            var transactionFiles = GetDeviceTransactionFiles(Device, MediaSource.PictureSync);
            Compatibility = new FsdsImportMediaCompatibility(new DesktopCapability(), transactionFiles);
        }

        protected override void InitializeSyncSet(ITransformBroker transformBroker)
        {
            var pictureSyncSetFactory = new PictureSyncSetFactory();
            // Reads DestinationAssignedPaths, which the base sets just before this hook. The
            // transform broker is not used.
            SyncSet = pictureSyncSetFactory.CreateWithFullQuality(DestinationAssignedPaths, Device.Capability);
        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly, unlike the public picture
    /// variant.
    /// </summary>
    class DestinationResourcesImportVideo : DestinationResourcesImport
    {
        internal DestinationResourcesImportVideo(IGallaViaInfo device,
                                          IRecentInfoCache selectionInfoCache,
                                          AccessorCachedTransactionFiles transactionFileCache,
                                          SyncEventManager syncEventManager,
                                          IFolderPath videoImportPath,
                                            bool userWantsOptimization)
            : base(device, MediaSource.Video, selectionInfoCache, transactionFileCache, syncEventManager, videoImportPath, userWantsOptimization)
        {
            var videoImportPaths = new MediaPaths(videoImportPath);
            DriveInfo = new DesktopDriveInfo(videoImportPaths);
        }

        protected override void InitializeCompatibility()
        {
            // Uses VideoSync because GetTransactionFilePath throws for Video.
            var transactionFiles = GetDeviceTransactionFiles(Device, MediaSource.VideoSync);
            Compatibility = new FsdsImportMediaCompatibility(new DesktopCapability(), transactionFiles);
        }

        protected override void InitializeSyncSet(ITransformBroker transformBroker)
        {
            var importVideoSyncSetFactory = new VideoImportSyncSetFactory();
            SyncSet = importVideoSyncSetFactory.Create(DestinationAssignedPaths, Device.Capability);
        }
    }
}
