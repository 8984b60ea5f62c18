/*
 * Extends the sync proxy for libraries of plain file-system items, such as folders of videos or
 * pictures. It adds, updates and removes library folders, keeping file statuses, folder watchers
 * and the UI's selection notifications in step with those changes. It also lists selected items
 * and builds the file-system synchronizer from the comparer, media source and progress manager
 * given at construction. ObjectDisposedException is swallowed without setting the base class's
 * disposed latch.
 */
using System;
using System.Collections.Generic;
using Torrora.Media.CommandRunner;
using Torrora.Media.CommandRunner.SyncEvents;
using Torrora.Media.Format;
using Torrora.Media.Source;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
using Torrora.Media.Sync.SyncControllers.DesktopToDevice.FileSystem;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync.SyncControllers
{
    /// <summary>
    /// This is a facade that encapsulates access to the media sync controller. Its purpose is to be wired up to the
    /// UI (View/ViewModel), allowing the user to sync their media. The sync may proceed in the background.
    /// </summary>
    public class FsdsSyncProxy : SyncControllerProxy
    {
        private readonly IMediaItemComparer _fileItemComparer;
        private readonly MediaSource _mediaSource;

        internal FsdsSyncProxy(IProxyOperations controller, ISyncSourceProvider sourceProvider,
            ISyncDestinationProvider destinationProvider, IMediaItemComparer fileItemComparer,
            ProgressDataEventManager progressDataEventManager, MediaSource mediaSource)
            : base(controller, sourceProvider, destinationProvider)
        {
            _fileItemComparer = fileItemComparer;
            // The source and destination providers don't know about notifications.
            ProgressDataEventManager = progressDataEventManager;
            _mediaSource = mediaSource;
        }

        internal ProgressDataEventManager ProgressDataEventManager { get; private set; }
        /// <summary>
        /// Hard cast, so every member that uses Library throws InvalidCastException unless the
        /// source library is an FsdsLibrary.
        /// </summary>
        internal new FsdsLibrary Library
        {
            get { return (FsdsLibrary)base.Library; }
        }
        /// <summary>
        /// Soft cast, so this is null when the source's watcher is some other type.
        /// </summary>
        internal new FsdsDataSourceWatcher Watcher
        {
            get { return base.Watcher as FsdsDataSourceWatcher; }
        }

        /// <summary>
        /// Order matters. The list joins the library first. Each new file's status is then updated
        /// from the device capability, and the folder watcher starts. Only then is the UI told that
        /// the selection changed.
        /// </summary>
        internal void AddValidatedListToDesktopLibrary(FsdsAddFolderResult folderResult)
        {
            try
            {
                Library.AddValidatedList(folderResult);
                foreach (var fileItem in folderResult.FileItems)
                {
                    ContentCompatibility.Capability.UpdateMediaItemStatus(fileItem);
                }

                // The list's FolderPath must be a LibraryFolder. Any other type throws
                // InvalidCastException here, which the catch does not handle.
                Watcher.AddFolderWatcher(folderResult.AddedList, ((LibraryFolder)folderResult.AddedList.FolderPath).IncludeSubfolders);

                Controller.ForceRaiseSelectionChanges();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        internal void RemoveListFromDesktopLibrary(IFsdsList list)
        {
            try
            {
                // Deselects the list before removing it, so the selector holds no stale entry for
                // it.
                Selector.DeSelectItem(list, false);
                // The watcher is removed and the UI notified only if the library actually removed
                // the list.
                if (Library.RemoveList(list))
                {
                    Watcher.RemoveFolderWatcher(list);
                    Controller.ForceRaiseSelectionChanges();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void UpdateListInDesktopLibrary(ILibraryFolder libraryFolder)
        {
            try
            {
                Library.UpdateList(libraryFolder);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Same snapshot copy as the base GetSelectedMediaItems, but without checking or setting
        /// the disposed latch.
        /// </summary>
        internal IList<T> GetSelectedItems<T>() where T : class, IMediaItem
        {
            IList<T> result = new List<T>();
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
            }

            return result;
        }

        internal IList<IFsdsFileItem> GetSelectedFileItemsInList(IFsdsList list)
        {
            var result = new List<IFsdsFileItem>();
            try
            {
                // Restricts the selection to items under the given list's id.
                var selected = Selector.GetSelectedMediaItems<IFsdsFileItem>(list.Id);
                foreach (var aTrack in selected)
                {
                    result.Add(aTrack);
                }
            }
            catch (ObjectDisposedException)
            {
            }

            return result;
        }

        /// <summary>
        /// Each call builds a new synchronizer. The comparer, media source and progress manager
        /// from construction are shared by every synchronizer this proxy creates.
        /// </summary>
        internal ISynchronizer CreateSynchronizer(IFsdsCommandGeneratorHelper commandGeneratorHelper, FsdsServiceCoordinator coordinator)
        {
            return new FsdsSyncSynchronizer(SourceProvider, DestinationProvider, _mediaSource, _fileItemComparer, commandGeneratorHelper, ProgressDataEventManager, coordinator);
        }
    }
}
