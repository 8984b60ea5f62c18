/*
 * Chooses which media to import from a library into a desktop destination. When selections start,
 * each existing media id in the destination content becomes either a selection or an orphan entry.
 * A loose file missing from the source library but still on disk becomes an orphan, and so does a
 * folder id whose path lies outside the device media folder. InitializeWithDestinationContents
 * selects the unmanaged items found by comparing the desktop content with the library's file
 * items, after any default filter. A deselection that is vetoed can record an orphan, while orphan
 * removal and added lists do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.DataAccess;
using Torrora.Media.DataAccess.Accessors;
using Torrora.Media.Device;
using Torrora.Media.Source;

namespace Torrora.Media.Sync.SyncProviders.Desktop.Source
{
    internal class FsdsImportSelector : FsdsSelector
    {
        /// <summary>
        /// With no filter, GetLibraryFileItems returns every file item in the library.
        /// </summary>
        internal FsdsImportSelector(DataSource source) : this(source, null) { }

        internal FsdsImportSelector(DataSource source, Predicate<IFsdsFileItem> defaultFilter) : base(source)
        {
            DefaultSelectionFilter = defaultFilter;
        }

        protected Predicate<IFsdsFileItem> DefaultSelectionFilter { get; set; }

        protected override void InitializeItemAndFolderSelections<T>(IDestinationContent content,
                                                                     IDictionary<IMediaRef, OrphanedFsdsItemData>
                                                                         orphans,
                                                                     IDictionary<IMediaRef, int> selections)
        {
            // Synced items are read here so that orphans can take their path and size data from
            // the synced record.
            var syncedItems = content.TransactionData.GetSyncedItems(DataAccessPolicy.IncludeExisting);
            IFolderPath deviceFolderPath = null;
            // Stays null unless the source is Video or Picture.
            deviceFolderPath = GetDeviceMediaFolderPath(content, deviceFolderPath);

            foreach(var id in content.GetExistingMediaIds<T>())
            {
                var pathOnDeviceForMedia = content.GetExistingPathForMedia(id);

                // typeof(T).IsAssignableFrom(typeof(IntegerFsdsFileItemId)) is true when T is that
                // id type or one of its base types or interfaces, so this picks the file-id pass,
                // and only for paths that are files.
                var isUnmanagedFile = typeof (T).IsAssignableFrom(typeof (IntegerFsdsFileItemId)) &&
                                      pathOnDeviceForMedia is IFilePath;
                // The folder-id pass treats a folder as an orphan when its existing path is not
                // under the device media folder.
                var isMissingOrphanFolder = typeof (T).IsAssignableFrom(typeof (IntegerLibraryFolderId)) &&
                                            !FolderPath.IsAncestor(pathOnDeviceForMedia, deviceFolderPath);

                // A file needs all three conditions (file path, no library item, still on disk); a
                // folder needs only the ancestry test.
                if((isUnmanagedFile &&
                    ((IMediaItemProvider) Source.Library)[id] == null &&
                    pathOnDeviceForMedia.Exists) ||
                   isMissingOrphanFolder)
                {
                    var syncedItem = syncedItems[id];
                    // The list id is built from 0. Path, size, compressed size and signature are
                    // copied from the synced record.
                    var newOrphan = new OrphanedFsdsItemData(
                        new IntegerFsdsListId(0),
                        id,
                        syncedItem.FilePath,
                        syncedItem.FileSize,
                        syncedItem.CompressedSize,
                        syncedItem.SourceSignature);

                    // Dictionary.Add throws if the id is already an orphan, so each id must be
                    // seen once.
                    orphans.Add(id, newOrphan);
                    continue;
                }

                // Ids that are not orphans are entered with selection value 0, and any earlier
                // value is overwritten.
                selections[id] = 0;
            }
        }

        public override void InitializeWithDestinationContents(ISyncDestinationProvider destinationProvider)
        {
            Validate.NotDisposed(this);
            Validate.ParamNotNull(destinationProvider, "destinationProvider");
            Validate.AssertNotNull(destinationProvider.Content);

            // The cast throws if the content is not DesktopMediaContent, so this selector only
            // works with a desktop destination.
            var importContents = (DesktopMediaContent) destinationProvider.Content;
            var allItemsInLibrary = GetLibraryFileItems();
            var unmanagedItems = DesktopMediaContentHelper.FindUnmanagedItems(importContents, allItemsInLibrary);

            foreach(var item in unmanagedItems)
            {
                // Each unmanaged item is selected with both flags false.
                SelectMediaItem(item, false, false);
            }
        }

        private IEnumerable<IFsdsFileItem> GetLibraryFileItems()
        {
            if(DefaultSelectionFilter != null)
            {
                // This query is deferred, so the filter runs again each time the result is
                // enumerated.
                return from i in ((IMediaItemProvider) Source.Library).GetMediaItems<IFsdsFileItem>() where DefaultSelectionFilter(i) select i;
            }

            return ((IMediaItemProvider) Source.Library).GetMediaItems<IFsdsFileItem>();
        }

        protected void HandleItemDeselect(IFsdsFileItem fileItem, SelectionChangedEventArgs args)
        {
            var vetoEventArgs = PreviewItemDeSelection(fileItem);

            int originalSelection;
            // An orphan is considered only when the deselection was vetoed and the item already
            // has an entry in the selection map.
            if (vetoEventArgs.IsVetoed && _fileItemSelection.TryGetValue(fileItem.Id, out originalSelection))
            {
                var wasSelected = originalSelection > 0;
                var enumerator = args.UpdatedItems<IFsdsList>().GetEnumerator();

                // Needs all three: the item was selected (value above 0), the destination file
                // exists, and the event has at least one updated list. Only the first such list is
                // used.
                if (wasSelected && vetoEventArgs.FullPathOnDestination.Exists && enumerator.MoveNext())
                {
                    var list = enumerator.Current;

                    long length;
                    // The boolean result is ignored; whatever is in length is stored as the size.
                    fileItem.Location.TryGetFileSizeInBytes(FileInfoRefreshPolicy.UseCachedIfPresent, out length);
                    // Compressed size is 0 and the signature is empty. The indexer replaces any
                    // earlier orphan entry for the id.
                    _orphanedItems[fileItem.Id] = new OrphanedFsdsItemData(list.Id, fileItem.Id,
                                                                            vetoEventArgs.FullPathOnDestination, length, 0,
                                                                            String.Empty);
                }
            }

            // Runs whether or not the deselection was vetoed.
            DeselectFileItem(fileItem, args);
        }

        protected override bool RemoveOrphans(IntegerFsdsListId orphanedVideoListId)
        {
            // Always false, so adding or restoring a list never clears import orphans.
            return false;
        }

        protected override void HandleAddedList(IFsdsList list) { }

        /// <summary>
        /// The caller passes null, which is returned unchanged for any source other than Video or
        /// Picture.
        /// </summary>
        private IFolderPath GetDeviceMediaFolderPath(IDestinationContent content, IFolderPath deviceFolderPath)
        {
            var mediaPaths = content.DriveInfo.MediaPaths;

            if (Source.MediaSource == MediaSource.Video)
            {
                deviceFolderPath = mediaPaths.VideoFolderPath;
            }
            else if (Source.MediaSource == MediaSource.Picture)
            {
                deviceFolderPath = mediaPaths.PictureFolderPath;
            }

            return deviceFolderPath;
        }
    }
}
