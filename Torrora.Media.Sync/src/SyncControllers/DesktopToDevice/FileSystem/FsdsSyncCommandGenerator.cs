/*
 * Generates desktop-to-device sync commands and adds handling for originals that were earlier
 * imported to the device. GenerateCommands has to run first. It loads a map from each desktop file
 * path to the device path of its imported original, falling back to an empty map, and it stores
 * the two sync options before it hands over to the base generation. While the base generation
 * runs, the overridden hooks read that map. They report OriginalImported for mapped items when
 * managed items on source are not synced. They can also queue a finish-stage delete of the device
 * original, guarded by IsSyncPathVerified.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.CommandRunner;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem.Coordinators;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem
{
    /// <summary>
    /// Implements an sync operations.
    /// </summary>
    internal class FsdsSyncCommandGenerator : FsdsCommandGenerator
    {
        #region Methods: protected   
        // ----------------------------------------------------------------------------
        protected override void QueueNewFileCommand(IMediaItem item, IFileTransformer fileTransformer, IFilePath assignedPath, IFilePath sourceFilePath)
        {
            // Both branches queue the same base copy. Only when managed items on source are synced
            // can the remove-originals option add a delete of the device original.
            if (_syncManagedItemsOnSource)
            {
                base.QueueNewFileCommand(item, fileTransformer, assignedPath, sourceFilePath);

                if (_removeOriginals)
                {
                    QueueDeleteAfterSyncCommand(item, assignedPath);
                }
            }
            else
            {
                base.QueueNewFileCommand(item, fileTransformer, assignedPath, sourceFilePath);
            }
        }

        // ----------------------------------------------------------------------------
        protected override MediaItemStatus GetTransferStatus(IMediaItem item, ICapability capability)
        {
            // With managed items on source not synced, a desktop file whose path is a key of the
            // import map reports OriginalImported instead of the base status.
            if (!_syncManagedItemsOnSource)
            {
                if (_originalImportMap.ContainsKey(item.Location.AsFilePath()))
                {
                    return MediaItemStatus.OriginalImported;
                }
            }
            return base.GetTransferStatus(item, capability);
        }

        // ----------------------------------------------------------------------------
        protected override void QueueDeleteAfterSyncCommand(IMediaItem item, IFilePath newAssignedPath)
        {
            IFilePath originalPathOnDevice;
            // Items without a recorded original on the device get no delete at all.
            if (_originalImportMap.TryGetValue(item.Location.AsFilePath(), out originalPathOnDevice))
            {
                // The lambda is stored in the command and evaluated later, so the file sizes are
                // checked at execution time, after the copy was queued.
                _syncCommands.QueueFinishCommand(new ConditionalDeleteCommand(new FileLocation(originalPathOnDevice), item.Id, _connectionManager,
                    () => IsSyncPathVerified(item.Location.AsFilePath(), newAssignedPath, originalPathOnDevice)));
            }
        }

        // ----------------------------------------------------------------------------
        private bool IsSyncPathVerified(IFilePath desktopPath, IFilePath newAssignedPathOnDevice, IFilePath originalPathOnDevice)
        {
            // If the new assigned path is the original's own path, deleting the "original" would
            // remove the freshly synced file, so verification refuses.
            if (newAssignedPathOnDevice.Equals(originalPathOnDevice))
            {
                return false;
            }

            long newAssignedSize;
            long originalSize;
            long desktopSize;

            // The new device copy and the desktop file must both report a positive size, and the
            // original's size must equal the desktop size. For example, desktop 5000, original
            // 5000 and new copy 4800 gives true, because the new copy only needs a positive size.
            // Sizes are read with DoNotRefresh.
            return (newAssignedPathOnDevice.TryGetFileSizeInBytes(FileInfoRefreshPolicy.DoNotRefresh, out newAssignedSize) &&
                newAssignedSize > 0L && desktopPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.DoNotRefresh, out desktopSize) && desktopSize > 0L &&
                originalPathOnDevice.TryGetFileSizeInBytes(FileInfoRefreshPolicy.DoNotRefresh, out originalSize) && (desktopSize == originalSize));
        }
        // ----------------------------------------------------------------------------
        #endregion


        #region Properties: private
        // ----------------------------------------------------------------------------
        private IDictionary<IFilePath, IFilePath> _originalImportMap;
        /// <summary>
        /// Supplies the original import map in GenerateCommands.
        /// </summary>
        private FsdsServiceCoordinator _coordinator;
        private bool _syncManagedItemsOnSource;
        private bool _removeOriginals;
        // ----------------------------------------------------------------------------
        #endregion


        #region Methods: public
        // ----------------------------------------------------------------------------
        public FsdsSyncCommandGenerator(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider, MediaSource mediaSource,
            IFileChecksum fileChecksum, IMediaItemComparer fileItemComparer, IFsdsCommandGeneratorHelper helper, SyncCommands syncCommands,
            ProgressDataEventManager progressDataEventManager, FsdsServiceCoordinator coordinator)
            : base(sourceProvider, destinationProvider, mediaSource, fileChecksum, fileItemComparer, helper, syncCommands, progressDataEventManager)
        {
            _coordinator = coordinator;
        }

        // ----------------------------------------------------------------------------
        internal override void GenerateCommands(SyncInfo info, SyncResult result, bool selectionFits, IMemoryInformation memInfo, ISyncSet syncSet)
        {

            IDictionary<IFilePath, IFilePath> importMap;
            // If the coordinator cannot supply the map, the empty map means no item reports
            // OriginalImported and no original delete is queued.
            _originalImportMap = _coordinator.TryGetOriginalImportMap(out importMap, 10000) ?
                importMap : new Dictionary<IFilePath, IFilePath>();

            // These options are set before base.GenerateCommands because the overridden hooks read
            // them during it.
            _syncManagedItemsOnSource = info.SyncManagedItemsOnSource;
            _removeOriginals = info.RemoveOriginalItems;

            base.GenerateCommands(info, result, selectionFits, memInfo, syncSet);
        }        
        #endregion
    }
}
