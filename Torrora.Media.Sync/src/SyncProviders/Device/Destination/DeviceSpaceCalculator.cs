/*
 * Keeps a running count of how a device sync would use drive space as the source selection
 * changes, split into three counters: items not yet on the device (_selectedSize), items already
 * present and kept (_existingSize), and present items that would be removed (_freedSize). Each
 * change goes through the sync set first, and its size summary gives the amounts moved between
 * counters; file items take separate paths depending on whether quality is preserved. Reset clears
 * the counters and replays orphaned items. MemoryInformationChanged is raised around each
 * selection change and whenever the sync size moves by more than half a percent of drive capacity.
 * A cancel from the registered SyncEventManager stops further item processing until the next
 * Reset.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Collection;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Common;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Music;
using Torrora.Media.Sync.SyncSets;
using Torrora.Media.Sync.SyncSets.Components.Calculator;
using ISyncSet = Torrora.Media.Sync.SyncSets.ISyncSet;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    internal sealed class DeviceSpaceCalculator : DisposableBase,
        IDestinationSizeProvider, ISyncSelectionListener, ISyncEventClient
    {
        private readonly IDestinationContent _content;
        /// <summary>
        /// Ids of items removed since the last Reset. The compression-on path checks this list and
        /// drops an id when that item is selected again.
        /// </summary>
        private readonly List<IntegerMediaId> _deselectedItems;
        private readonly IDriveInfo _drive;
        /// <summary>
        /// Split recorded by the compression-off path for device copies stored compressed, keyed by
        /// item id, so MediaRemoved can take back exactly what was added. Dictionary.Add throws if
        /// an id already has an entry; only MediaRemoved and ResetCounters remove entries.
        /// </summary>
        private readonly IDictionary<IMediaRef, FileWithAdditionalSize> _filesWithAdditionalSize;
        private readonly bool _preserveQuality;
        private readonly ISyncSet _syncSet;
        private readonly ISizeOnDiskCalculator _sizeOnDiskCalculator;

        private SyncEventManager _syncEventManager;
        private long _existingSize;
        private long _freedSize;
        private long _selectedSize;
        /// <summary>
        /// Set by OnSyncCancelled; while it is true, MediaAdded and MediaRemoved stop at their next
        /// item. Only Reset clears it.
        /// </summary>
        private bool _spaceCalculationCancelled;
        private IDestinationAssignedPaths _assignedPaths;

        internal DeviceSpaceCalculator(IDriveInfo drive, IDestinationContent content, ISyncSet syncSet,
            bool preserveQuality, ISizeOnDiskCalculator sizeOnDiskCalculator, IDestinationAssignedPaths assignedPaths)
        {
            Validate.ParamNotNull(content, "content");
            Validate.ParamNotNull(drive, "drive");
            Validate.ParamNotNull(syncSet, "syncSet");
            _drive = drive;
            _content = content;
            _syncSet = syncSet;
            _preserveQuality = preserveQuality;
            _sizeOnDiskCalculator = sizeOnDiskCalculator;
            _assignedPaths = assignedPaths;
            _deselectedItems = new List<IntegerMediaId>();
            _filesWithAdditionalSize = new Dictionary<IMediaRef, FileWithAdditionalSize>();
        }

        public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;

        public void Reset()
        {
            // Cleared before the orphan replay below, because MediaAdded would otherwise stop at
            // the first orphaned item.
            _spaceCalculationCancelled = false;
            ResetCounters();
            // Runs after ResetCounters so orphaned items are counted from zero.
            RaiseAddEventForOrphanedItems();
        }

        public IMemoryInformation GetMemoryInformation()
        {
            try
            {
                _drive.Space.Refresh(SpaceNotifyPolicy.None);
            }
            catch (DriveSpaceAccessException)
            {
                // It's unlikely that we can recover from this situation because we have no
                // alternative source for a total space signal, and even if we have stale
                // information it is better to show it than to show nothing.
            }
            return new MemoryInformation(_drive, _selectedSize, _existingSize, _freedSize);
        }

        public void OnSourceSelectionChanged(SelectionChangedEventArgs args)
        {
            // Listeners are told once before any item is processed and once after all are, and in
            // between whenever MediaAdded or MediaRemoved sees a significant change.
            NotifySpaceIsChanging();

            MediaAdded(args.SelectedItems<IMusicPlaylist>());
            MediaAdded(args.SelectedItems<IMusicTrack>());
            MediaAdded(args.SelectedItems<IFsdsFileItem>());

            // Deselections are handled after selections, so an item both selected and deselected
            // in the same args is added and then removed again.
            MediaRemoved(args.DeselectedItem<IMusicPlaylist>());
            MediaRemoved(args.DeselectedItem<IMusicTrack>());
            MediaRemoved(args.DeselectedItem<IFsdsFileItem>());

            // Only track updates are handled; MediaUpdated removes and re-adds them so the new
            // size replaces the old one.
            MediaUpdated(args.UpdatedItems<IMusicTrack>());
            NotifySpaceIsChanging();
        }

        private void OnSyncCancelled(object sender, SyncCanceledEventArgs e)
        {
            _spaceCalculationCancelled = true;
        }

        private void ResetCounters()
        {
            // The sync set is reset together with the counters so both start from an empty
            // selection.
            _syncSet.Reset();
            _selectedSize = 0;
            _existingSize = 0;
            _freedSize = 0;
            _deselectedItems.Clear();
            _filesWithAdditionalSize.Clear();
        }

        ///<summary>
        ///This mimics a source selection that encompasses every playlist and song we know
        ///about in the Library, the reason being that synchronization can add those
        ///otherwise deselected items when it synchronizes playlists.
        ///</summary>
        private void RaiseAddEventForOrphanedItems()
        {
            var args = new SelectionChangedEventArgs();
            args.ItemsSelected(_content.OrphanedMediaItems);
            OnSourceSelectionChanged(args);
        }

        /// <summary>
        /// Takes from _freedSize only when it holds at least sizeDiff, so freed never goes negative
        /// here. With freed 50 and sizeDiff 80, existing grows by 80 and freed stays at 50.
        /// </summary>
        private void StandardMoveFromFreedToExistingSpace(long sizeDiff)
        {
            _existingSize += sizeDiff;

            if (_freedSize >= sizeDiff)
            {
                _freedSize -= sizeDiff;
            }
        }

        /// <summary>
        /// There is no bounds check here. Callers either check _existingSize first or pass only the
        /// overflow from _selectedSize.
        /// </summary>
        private void StandardMoveFromExistingToFreedSpace(long sizeDiff)
        {
            _existingSize -= sizeDiff;
            _freedSize += sizeDiff;
        }

        /// <summary>
        /// Each item goes into the sync set through one of three helpers. lastSize holds
        /// TotalSyncSize as of the last notification, so listeners hear only about changes that
        /// pass IsSpaceChangeSignificant.
        /// </summary>
        private void MediaAdded<T>(IEnumerable<T> elementsToAdd) where T : IMediaItem
        {
            long lastSize = _syncSet.TotalSyncSize;
            foreach (var item in elementsToAdd)
            {
                if (_spaceCalculationCancelled)
                {
                    break;
                }

                // File items take the image calculations: _preserveQuality picks the
                // compression-off path, and otherwise the compression-on path is used.
                if (item is IFsdsFileItem)
                {
                    if (_preserveQuality)
                    {
                        ImageSpaceCalculationsWithCompressionOff(item);
                    }
                    else
                    {
                        ImageSpaceCalculationsWithCompressionOn(item);
                    }
                }
                else
                {
                    CalculateSize(item);
                }

                if (IsSpaceChangeSignificant(lastSize))
                {
                    NotifySpaceIsChanging();
                    lastSize = _syncSet.TotalSyncSize;
                }
            }
        }

        /// <summary>
        /// AddItem runs even for unmanaged items so the sync set still holds them, but an unmanaged
        /// item or a null summary leaves all counters unchanged.
        /// </summary>
        private void CalculateSize<T>(T item) where T : IMediaItem
        {
            ISyncSetSizeSummary sizeSummary = _syncSet.AddItem(item);
            if (IsUnmanagedItem(item) || sizeSummary == null)
            {
                return;
            }

            long sizeDiff = sizeSummary.TotalSizeIncrease;
            // Items already on the device count as existing and may take back freed space counted
            // for them earlier; anything else is new data to copy.
            if (_content.IsMediaItemPresent(item.Id as IntegerMediaId))
            {
                StandardMoveFromFreedToExistingSpace(sizeDiff);
            }
            else
            {
                _selectedSize += sizeDiff;
            }
        }

        /// <summary>
        /// True when the assigned path is an IFilePath of positive size that the destination
        /// content does not list as present. For example, a 4 MB file at the path with
        /// IsMediaItemPresent false gives true, while a zero-size file or a path that is not an
        /// IFilePath gives false.
        /// </summary>
        private bool IsUnmanagedItem(IMediaItem item)
        {
            IFilePath trackPath = _assignedPaths.GetAssignedPathForMediaItem(item) as IFilePath;
            if (trackPath != null)
            {
                long size;
                trackPath.TryGetFileSizeInBytes(FileInfoRefreshPolicy.None, out size);
                return (!_content.IsMediaItemPresent(item.Id as IntegerMediaId)) && size > 0;
            }
            return false;
        }

        private void ImageSpaceCalculationsWithCompressionOn<T>(T item) where T : IMediaItem
        {
            ISyncSetSizeSummary sizeSummary = _syncSet.AddItem(item);
            if (sizeSummary == null)
            {
                return;
            }

            long sizeDiff = sizeSummary.TotalSizeIncrease;
            // Items not removed since the last Reset are sorted by how their device copy is
            // stored.
            if (!_deselectedItems.Contains((IntegerMediaId)item.Id))
            {
                ISyncedItem syncedItem;
                if (_content.TryGetSyncedItem(item.Id, out syncedItem))
                {
                    // For an uncompressed device copy, the sync set's increase counts as existing,
                    // and freed grows by the item's size on disk less the summary's FileSize. With
                    // SizeOf 5,000,000 and FileSize 1,200,000, freed grows by 3,800,000.
                    if (!syncedItem.IsCompressed())
                    {
                        _existingSize += sizeDiff;
                        _freedSize += _sizeOnDiskCalculator.SizeOf(item) - sizeSummary.FileSize;
                    }
                    else
                    {
                        StandardMoveFromFreedToExistingSpace(sizeDiff);
                    }
                }
                else
                {
                    // Not synced yet, so the whole increase is new data.
                    _selectedSize += sizeDiff;
                }
            }
            else
            {
                // Re-selecting a removed item is counted by plain presence. The id is then dropped
                // from the list so a later add takes the branch above.
                if (_content.IsMediaItemPresent(item.Id as IntegerMediaId))
                {
                    StandardMoveFromFreedToExistingSpace(sizeDiff);
                }
                else
                {
                    _selectedSize += sizeDiff;
                }
                _deselectedItems.Remove((IntegerMediaId)item.Id);
            }
        }

        /// <summary>
        /// A device copy stored compressed has its original size, folder size and metadata size
        /// counted as existing, and the rest of the increase counted as selected. With an increase
        /// of 1000, SizeOf 700, FolderSize 20 and MetaDataSize 30, 750 goes to existing and 250 to
        /// selected.
        /// </summary>
        private void ImageSpaceCalculationsWithCompressionOff<T>(T item) where T : IMediaItem
        {
            ISyncSetSizeSummary sizeSummary = _syncSet.AddItem(item);
            if (sizeSummary == null)
            {
                return;
            }

            long sizeDiff = sizeSummary.TotalSizeIncrease;
            ISyncedItem syncedItem;
            if (_content.TryGetSyncedItem(item.Id, out syncedItem))
            {
                if (syncedItem.IsCompressed())
                {
                    long additionalOriginalSize = _sizeOnDiskCalculator.SizeOf(item) +
                                                  sizeSummary.FolderSize +
                                                  sizeSummary.MetaDataSize;
                    _existingSize += additionalOriginalSize;
                    long additionalCompressionSize = sizeDiff - additionalOriginalSize;
                    _selectedSize += additionalCompressionSize;
                    // As in StandardMoveFromFreedToExistingSpace, freed is reduced only when it
                    // can cover the whole amount.
                    if (_freedSize >= additionalOriginalSize)
                    {
                        _freedSize -= additionalOriginalSize;
                    }
                    _filesWithAdditionalSize.Add(item.Id,
                        new FileWithAdditionalSize(additionalOriginalSize, additionalCompressionSize));
                }
                else
                {
                    StandardMoveFromFreedToExistingSpace(sizeDiff);
                }
            }
            else
            {
                _selectedSize += sizeDiff;
            }
        }

        /// <summary>
        /// Each item leaves the sync set first, and the size that call returns is what the counters
        /// give back.
        /// </summary>
        private void MediaRemoved<T>(IEnumerable<T> elementsToRemove) where T : IMediaItem
        {
            long lastSize = _syncSet.TotalSyncSize;
            foreach (var item in elementsToRemove)
            {
                if (_spaceCalculationCancelled)
                {
                    break;
                }

                long sizeDiff = _syncSet.RemoveItem(item);

                // Unmanaged items were never counted, so only the sync set changes and their id is
                // not recorded as deselected.
                if (IsUnmanagedItem(item))
                {
                    continue;
                }

                FileWithAdditionalSize file;
                // Entries from the compression-off path are undone from the stored split rather
                // than from sizeDiff. With FileSize 750 and AdditionalSize 250, existing drops by
                // 750, selected drops by 250 and freed grows by 750.
                if (_filesWithAdditionalSize.TryGetValue(item.Id, out file))
                {
                    _existingSize -= file.FileSize;
                    _selectedSize -= file.AdditionalSize;
                    _freedSize += file.FileSize;
                    _filesWithAdditionalSize.Remove(item.Id);
                }
                else if (_content.IsMediaItemPresent(item.Id as IntegerMediaId))
                {
                    // The move is skipped entirely when existing could not cover it.
                    if (_existingSize >= sizeDiff)
                    {
                        StandardMoveFromExistingToFreedSpace(sizeDiff);
                    }
                }
                else
                {
                    StandardRemoveFromSelected(sizeDiff);
                }

                // Recorded so that re-selecting this item on the compression-on path is counted by
                // plain presence.
                _deselectedItems.Add((IntegerMediaId)item.Id);

                if (IsSpaceChangeSignificant(lastSize))
                {
                    NotifySpaceIsChanging();
                    lastSize = _syncSet.TotalSyncSize;
                }
            }
        }

        /// <summary>
        /// Overflow past zero is taken as space that had been counted as existing. With selected 30
        /// and sizeDiff 50, selected becomes -20, so 20 moves from existing to freed and selected
        /// is set to 0.
        /// </summary>
        private void StandardRemoveFromSelected(long sizeDiff)
        {
            _selectedSize -= sizeDiff;

            if (_selectedSize < 0)
            {
                StandardMoveFromExistingToFreedSpace(-1*_selectedSize);
                _selectedSize = 0;
            }
        }

        /// <summary>
        /// The same sequence is enumerated twice, once by each call.
        /// </summary>
        private void MediaUpdated<T>(IEnumerable<T> elementsToUpdate) where T : IMediaItem
        {
            // In sized calculation, updates consist of a remove followed by an add.

            MediaRemoved(elementsToUpdate);
            MediaAdded(elementsToUpdate);
        }

        /// <summary>
        /// Reads fresh memory information and raises MemoryInformationChanged through Eventer; if
        /// the read fails, this notification is skipped.
        /// </summary>
        private void NotifySpaceIsChanging()
        {
            try
            {
                var eventArgs = new MemoryInformationEventArgs(GetMemoryInformation(), true);
                Eventer.Raise(this, MemoryInformationChanged, eventArgs);
            }
            catch (DriveSpaceAccessException)
            {
                // It's unlikely that we can recover from this situation because we have no
                // alternative source for a total space signal, and even if we have stale
                // information it is better to show it than to show nothing.
            }
            catch (DriveNotReadyException)
            {
                // When syncing to iPhone/iPod if the device is connected but iTunes has no rights to the files,
                // the MemoryInformation may not be able to be read.  This is normal and shouldn't be an error.
            }
        }

        /// <summary>
        /// Compares the change in TotalSyncSize since the last notification with the drive's
        /// capacity, and anything above 0.5% is significant. On a drive of 16,000,000,000 bytes the
        /// threshold is 80,000,000 bytes.
        /// </summary>
        private bool IsSpaceChangeSignificant(long sizeAtLastUpdate)
        {
            double sizeDiff = Math.Abs(_syncSet.TotalSyncSize - sizeAtLastUpdate);
            return ((sizeDiff / _drive.Capacity) > .005);
        }

        /// <summary>
        /// Subscribes to SyncCancelled so a cancelled sync stops the item loops; Dispose
        /// unsubscribes from the manager stored here.
        /// </summary>
        public void RegisterEventManager(SyncEventManager eventManager)
        {
            _syncEventManager = eventManager;
            _syncEventManager.SyncCancelled += OnSyncCancelled;
        }

        protected override void Dispose(bool disposing)
        {
            if  (disposing)
            {
                if (_syncEventManager != null)
                {
                    _syncEventManager.SyncCancelled -= OnSyncCancelled;
                }
                // The calculator disposes the sync set along with itself.
                _syncSet.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Holds the two parts of a compressed device file's counted size: FileSize went to existing
    /// space and AdditionalSize went to selected space.
    /// </summary>
    public class FileWithAdditionalSize
    {
        private long _additionalSize;
        private long _fileSize;

        public FileWithAdditionalSize(long fileSize, long additionalSize)
        {
            _fileSize = fileSize;
            _additionalSize = additionalSize;
        }

        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public long AdditionalSize
        {
            get { return _additionalSize; }
            set { _additionalSize = value; }
        }
    }
}
