/*
 * Gives the UI one object for selecting media and asking about the sync state of a source library
 * against a destination device. The constructor resolves the selector, data source, watcher,
 * destination content, compatibility and size provider from the two providers and caches them.
 * Each public method asks the selector or the destination about the selection, the device
 * contents, compatibility or free space. The first ObjectDisposedException caught in most methods
 * sets a latch. From then on, those methods return false, zero, null or empty without touching the
 * providers. Subclasses add media-specific queries on top of these cached references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Format;
using Torrora.Media.Music;
using Torrora.Media.Source;
using Torrora.Media.Source.iTunes;
using Torrora.Media.Sync.SyncProviders;
using Torrora.Media.Sync.SyncProviders.Desktop.Source;
using Torrora.Media.Sync.SyncProviders.Desktop.Source.Music;
using Torrora.Media.Sync.SyncSets;

namespace Torrora.Media.Sync.SyncControllers.DesktopToDevice
{
    /// <summary>
    /// This is a facade that encapsulates access to the media sync controller.
    /// Its purpose is to be wired up to the UI (View/ViewModel), allowing the user
    /// to sync their media. The sync may proceed in the background.
    /// </summary>
    public class SyncControllerProxy
    {
        /// <summary>
        /// Set only in the catch blocks and never cleared, so a proxy whose providers were disposed
        /// stays inert for the rest of its life.
        /// </summary>
        private bool _controllerIsDisposed;

        /// <summary>
        /// Resolves the dependencies in chain order: the selector comes from the source provider,
        /// the source from the selector, and the watcher from the source. Each link is asserted
        /// non-null before the next one is read. Controller is not validated.
        /// </summary>
        internal SyncControllerProxy(IProxyOperations controller, ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider)
        {
            Controller = controller;
            Validate.AssertNotNull(sourceProvider);
            Validate.AssertNotNull(destinationProvider);
            SourceProvider = sourceProvider;
            DestinationProvider = destinationProvider;

            Selector = sourceProvider.Selector;
            Validate.AssertNotNull(Selector);

            Source = Selector.Source;
            Validate.AssertNotNull(Source);

            Watcher = Source.Watcher;
            Validate.AssertNotNull(Watcher);

            DestinationContent = DestinationProvider.Content;
            ContentCompatibility = DestinationProvider.Compatibility;
            SizeProvider = DestinationProvider.SizeProvider;

            Validate.AssertNotNull(DestinationContent);
            Validate.AssertNotNull(ContentCompatibility);
            Validate.AssertNotNull(SizeProvider);
        }

        protected IProxyOperations Controller { get; private set; }
        protected IMediaSelector Selector { get; private set; }
        public ISyncSourceProvider SourceProvider { get; private set; }
        public ISyncDestinationProvider DestinationProvider { get; private set; }
        public DataSource Source { get; private set; }
        public IMediaLibrary Library
        {
            get { return Source.Library; }
        }

        public IDataSourceChangeWatcher Watcher { get; private set; }

        protected IDestinationContent DestinationContent { get; private set; }
        protected IContentCompatibility ContentCompatibility { get; private set; }
        protected IDestinationSizeProvider SizeProvider { get; private set; }

        /// <summary>
        /// Returns a copy on each read, so callers cannot change the destination's live sync set.
        /// </summary>
        public ISyncSet ActiveSyncSet
        {
            get { return DestinationProvider.ActiveSyncSet.GetCopy(); }
        }

        /// <summary>
        /// Each selection change forwards to the selector. A disposal sets the latch and is
        /// otherwise swallowed, so the UI call simply does nothing.
        /// </summary>
        public void SelectItem(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return;
            }
            try
            {
                Selector.SelectItem(item);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
        }

        public void SelectItems(IEnumerable<IMediaItem> items)
        {
            if (_controllerIsDisposed)
            {
                return;
            }
            try
            {
                Selector.SelectItems(items);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
        }

        public void DeselectItem(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return;
            }
            try
            {
                Selector.DeSelectItem(item);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
        }

        public void DeselectItems(IEnumerable<IMediaItem> items)
        {
            if (_controllerIsDisposed)
            {
                return;
            }
            try
            {
                Selector.DeselectItems(items);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
        }

        /// <summary>
        /// Has two branches: first whether any new, valid item waits to be copied, then whether
        /// anything deselected waits to be removed. Each branch stops at its first hit.
        /// </summary>
        public bool HasUnsyncedSelectionChanges
        {
            get
            {
                if (_controllerIsDisposed)
                {
                    return false;
                }
                try
                {
                    if (AreItemsToBeAdded())
                    {
                        return true;
                    }
                    if (AreItemsToBeRemoved())
                    {
                        return true;
                    }
                }
                catch (ObjectDisposedException)
                {
                    _controllerIsDisposed = true;
                }
                return false;
            }
        }

        public bool HasItemsForSync
        {
            get
            {
                if (_controllerIsDisposed)
                {
                    return false;
                }
                try
                {
                    // GetChangedMediaItemCount(true) stops at the first changed item, so this
                    // check costs at most one checksum match.
                    return HasUnsyncedSelectionChanges || (GetChangedMediaItemCount(true) > 0);
                }
                catch (ObjectDisposedException)
                {
                    _controllerIsDisposed = true;
                }
                return false;
            }
        }

        /// <summary>
        /// Deletes the item from the source's library; the import proxies do, other proxies have nothing to delete.
        /// </summary>
        public virtual void DeleteMediaItem(IMediaItem mediaItem)
        {
        }

        #region HasUnsyncedSelectionChanges Helpers

        /// <summary>
        /// Counts only items that are selected, not yet on the destination, not provider
        /// references, and whose last known status is Valid. Invalid new selections do not count as
        /// pending changes.
        /// </summary>
        protected virtual bool AreItemsToBeAdded()
        {
            foreach (var item in GetSelectedUnsyncedItems())
            {
                if (item.GetLastKnownStatus() == MediaItemStatus.Valid)
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual bool AreItemsToBeRemoved()
        {
            IEnumerable<IMediaRef> unSelectedMediaIds = Selector.GetUnSelectedMediaIds();
            // Checks for emptiness by asking for a first element, without enumerating or counting
            // the rest.
            return unSelectedMediaIds.GetEnumerator().MoveNext();
        }

        #endregion
        public bool IsSelected(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return false;
            }
            try
            {
                return Selector.IsSelected(item);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return false;
        }

        /// <summary>
        /// Counts selected items on the device whose source file's checksum no longer matches the
        /// signature stored when it was synced. The item type is chosen from the selector: music
        /// tracks for a MusicSelector and file items for an FsdsSelector. Any other selector yields
        /// 0.
        /// </summary>
        public int GetChangedMediaItemCount(bool returnAfterOne)
        {
            if (_controllerIsDisposed)
            {
                return 0;
            }

            var changedMediaItemCount = 0;
            var fileChecksum = new FileChecksum();

            try
            {
                // Determine if item needs to be re-sync'ed only for selected and changed items
                if (Selector is MusicSelector)
                {
                    changedMediaItemCount = GetChangedMediaItemCount<IMusicTrack>(fileChecksum, changedMediaItemCount, returnAfterOne);
                }
                else if (Selector is FsdsSelector)
                {
                    changedMediaItemCount = GetChangedMediaItemCount<IFsdsFileItem>(fileChecksum, changedMediaItemCount, returnAfterOne);
                }
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }

            return changedMediaItemCount;
        }

        /// <summary>
        /// The counter comes in as a parameter and is returned updated. With returnAfterOne, the
        /// result is 0 or 1. Otherwise, with three selected items, two of them on the device and
        /// one edited since the sync, the result is 1.
        /// </summary>
        private int GetChangedMediaItemCount<T>(FileChecksum fileChecksum, int changedMediaItemCount, bool returnAfterOne)
            where T : class, IMediaItem
        {
            foreach (var syncedTrack in Selector.GetSelectedMediaItems<T>())
            {
                if (IsMediaItemOnDestination(syncedTrack))
                {
                    // The destination path is only required to be non-null. The checksum itself is
                    // taken from the item's source location.
                    var filePath = GetActualPathForMediaItem(syncedTrack) as IFilePath;
                    try
                    {
                        ISyncedItem destinationItem;
                        // All three conditions are required, in order: an existing destination
                        // file, a synced-item record for the id, and a differing source signature.
                        if (filePath != null &&
                            DestinationProvider.Content.TryGetSyncedItem(syncedTrack.Id, out destinationItem) &&
                            AreSourceSignaturesDifferent(destinationItem.SourceSignature, fileChecksum, syncedTrack.Location.AsFilePath())
                            )
                        {
                            changedMediaItemCount++;
                            if (returnAfterOne)
                            {
                                break;
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
            return changedMediaItemCount;
        }

        /// <summary>
        /// Compares the fresh checksum with the stored one by ordinal comparison, ignoring case.
        /// </summary>
        protected virtual bool AreSourceSignaturesDifferent(string itemSignature, FileChecksum fileChecksum,
                                                            IFilePath filePath)
        {
            if (_controllerIsDisposed)
            {
                return false;
            }
            try
            {
                string sign = fileChecksum.GetChecksum(filePath);
                return 0 != String.Compare(sign, itemSignature, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns a snapshot list. It is empty after disposal, and partial if disposal happens
        /// during enumeration.
        /// </summary>
        public IList<T> GetSelectedMediaItems<T>() where T : class, IMediaItem
        {
            IList<T> result = new List<T>();
            if (_controllerIsDisposed)
            {
                return result;
            }
            try
            {
                var selected = Selector.GetSelectedMediaItems<T>();
                foreach (T aTrack in selected)
                {
                    result.Add(aTrack);
                }
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }

            return result;
        }

        public IEnumerable<T> GetDeselectedMediaItems<T>() where T : class, IMediaItem
        {
            IList<T> result = new List<T>();
            if (_controllerIsDisposed)
            {
                return result;
            }
            try
            {
                var deselected = Selector.GetDeSelectedMediaItems<T>();
                foreach (T aTrack in deselected)
                {
                    result.Add(aTrack);
                }
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }

            return result;
        }

        /// <summary>
        /// Keeps the selection order and tests membership with the HashSet's own equality comparer.
        /// </summary>
        public IList<T> GetSubSetSelectedMediaItems<T>(HashSet<T> matches) where T : class, IMediaItem
        {
            var selectedItems = GetSelectedMediaItems<T>();
            var subset = selectedItems.Where(item => matches.Contains(item));
            return subset.ToList();
        }

        public IMemoryInformation GetMemoryInformation()
        {
            if (_controllerIsDisposed)
            {
                return null;
            }
            try
            {
                IDriveInfo driveInfo = DestinationProvider.Drive;
                // Returns null both when the device has no drive info and when the drive is not
                // ready, so callers cannot tell the two cases apart.
                if (driveInfo != null && driveInfo.IsReady)
                {
                    return SizeProvider.GetMemoryInformation();
                }
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return null;
        }

        public bool IsMediaItemOnDestination(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return false;
            }
            try
            {
                return DestinationContent.IsMediaItemPresent(item.Id);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }

            return false;
        }

        public bool IsCompatible(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return false;
            }
            try
            {
                return DestinationProvider.Compatibility.IsCompatible(item);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return false;
        }

        public ICapability GetCapabilities()
        {
            if (_controllerIsDisposed)
            {
                return null;
            }
            try
            {
                return DestinationProvider.Compatibility.Capability;
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return null;
        }

        public IFullPath GetActualPathForMediaItem(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return null;
            }
            try
            {
                return DestinationContent.GetExistingPathForMedia(item.Id);
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the destination has no assigned-path service, as well as after
        /// disposal.
        /// </summary>
        public IFullPath GetAssignedPathForMediaItem(IMediaItem item)
        {
            if (_controllerIsDisposed)
            {
                return null;
            }
            try
            {
                IDestinationAssignedPaths assignedPaths = DestinationProvider.AssignedPaths;
                if (assignedPaths != null)
                {
                    return assignedPaths.GetAssignedPathForMediaItem(item);
                }
            }
            catch (ObjectDisposedException)
            {
                _controllerIsDisposed = true;
            }
            return null;
        }

        public void ForceRaiseSelectionChanges()
        {
            if (_controllerIsDisposed)
            {
                return;
            }
            // Unlike the other methods, this has no ObjectDisposedException handler. An exception
            // from the controller reaches the caller.
            Controller.ForceRaiseSelectionChanges();
        }

        /// <summary>
        /// A lazy iterator, so the selector and destination are queried while the caller
        /// enumerates. A disposal therefore surfaces inside the caller's try block.
        /// </summary>
        private IEnumerable<IMediaItem> GetSelectedUnsyncedItems()
        {
            var selections = Selector.GetSelectedMediaItems<IMediaItem>();
            foreach (var item in selections)
            {
                // Tests the runtime type of the item's Id. Items whose Id implements
                // IMediaProviderRef are never reported as unsynced.
                if (!typeof(IMediaProviderRef).IsAssignableFrom(item.Id.GetType()))
                {
                    if (!IsMediaItemOnDestination(item))
                    {
                        yield return item;
                    }
                }
            }
        }
    }
}
