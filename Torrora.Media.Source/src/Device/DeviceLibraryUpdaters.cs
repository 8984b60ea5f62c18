using System;
using System.Collections.Generic;
using System.Linq;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Device;
using Torrora.Media.Library;
using Torrora.Media.Source.Docs;

namespace Torrora.Media.Source.Device
{
    public abstract class DeviceVisualMediaLibraryUpdater<T> : IDeviceLibraryUpdater
        where T : class, IVisualMediaItem
    {
        #region Properties

        /// <summary>
        /// Device that the update is operating on
        /// </summary>
        private IGallaViaInfo Device { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Library updater constructor
        /// </summary>
        /// <param name="library">The media library</param>
        /// <param name="device">The device the library belongs to</param>
        protected DeviceVisualMediaLibraryUpdater(DeviceVisualMediaLibrary<T> library, IGallaViaInfo device)
        {
            Validate.AssertNotNull(library);
            Library = library;
            Device = device;
        }

        protected abstract T ConvertDesktopItemToDeviceItem(IMediaItem desktopMediaItem, IFullPath destinationPath, IMediaItemProvider album, DateTime creationTime);

        #region Member variable changed events

        /// <summary>
        /// Event when the library is updated.
        /// </summary>
        private EventHandler<LibraryStructureChangeEventArgs> m_LibraryStructureChanged;

        /// <summary>
        /// Event when the library is updated.
        /// </summary>
        public event EventHandler<LibraryStructureChangeEventArgs> LibraryUpdated
        {
            add { m_LibraryStructureChanged += value; }
            remove { m_LibraryStructureChanged -= value; }
        }

        protected void RaiseLibraryStructureChanged(LibraryStructureChangeEventArgs e)
        {
            Eventer.Raise(this, m_LibraryStructureChanged, e);
        }

        #endregion

        #region Library Updates
        #region Add item
        /// <summary>
        /// Gets the library
        /// </summary>
        public DeviceVisualMediaLibrary<T> Library { get; private set; }

        /// <summary>
        /// Force add the item if it wasn't already in the library when running the update process, then
        /// update the library change event args to represent the operation.
        /// </summary>
        /// <param name="mediaItem">The new media item</param>
        /// <param name="destinationPath">The device path</param>
        public void ForceAddItem(IMediaItem mediaItem, IFullPath destinationPath)
        {
            // An item whose path is already in the library is not added again, so a repeated force
            // add does nothing.
            if (Library == null || Library.GetLeafMediaItems().Where(item => item.FilePath.Equals(destinationPath)).Any())
            {
                return;
            }

            var eventArgs = new LibraryStructureChangeEventArgs();
            eventArgs.IsForceAddItem = true;
            var newItem = CreateAndAddItemToLibrary(destinationPath, mediaItem, eventArgs);
            eventArgs.DetectedItemsChanges.AddedItems.Add(newItem);
            RaiseLibraryStructureChanged(eventArgs);
        }

        private T CreateAndAddItemToLibrary(IFullPath fixedPath, IMediaItem mediaItem, LibraryStructureChangeEventArgs libraryChangeEventArgs)
        {
            DateTime creationTime = DateTime.Now;

            // Each forced add is stamped later than every item already present, so it sorts as the
            // newest. Example: if the newest item is 10:00:05 and the clock reads 10:00:03, the
            // new item gets 10:00:06.
            if (Library.MostRecentCreationTime >= creationTime)
            {
                creationTime = Library.MostRecentCreationTime.Add(TimeSpan.FromSeconds(1));
            }

            // A null result, such as a non-document item, is not added, but it is still returned
            // and put into AddedItems.
            var item = ConvertDesktopItemToDeviceItem(mediaItem, fixedPath, null, creationTime);
            if (item != null)
            {
                Library.Add(item, libraryChangeEventArgs);
            }
            return item;
        }

        #endregion
        #region Remove item
        /// <summary>
        /// Force remove the item from the library if it exists, then
        /// update the library change event args to represent the operation.
        /// </summary>
        /// <param name="mediaItem">The media item to remove</param>
        public bool ForceRemoveItem(IMediaItem mediaItem)
        {
            if (Library == null)
            {
                return false;
            }

            // The item must be of type T; any other type throws an InvalidCastException here.
            var item = (T)mediaItem;

            Library.Remove(item);
            SignalItemsRemoved(item);
            return true;
        }
        #endregion
        #region Update item
        /// <summary>
        /// Force update the item in the library, then
        /// update the library change event args to represent the operation.
        /// </summary>
        /// <param name="oldDeviceItem">OldDeviceMediaItem</param>
        /// <param name="desktopMediaItem">DesktopMediaItem</param>
        /// <param name="destinationPath">Destination Path</param>
        public void ForceUpdateItem(IMediaItem oldDeviceItem, IMediaItem desktopMediaItem, IFullPath destinationPath)
        {
            if (Library == null)
            {
                return;
            }

            // Unlike add, the update uses the current clock with no bump past
            // MostRecentCreationTime.
            var creationTime = DateTime.Now;
            var deviceItem = ConvertDesktopItemToDeviceItem(desktopMediaItem, destinationPath, null, creationTime);
            if (deviceItem == null)
            {
                return;
            }

            IMediaItem item;
            // The update applies only when the id from the destination path is already present;
            // otherwise nothing happens and no event is raised.
            if (!Library.TryResolve(deviceItem.Id, out item))
            {
                return;
            }

            var eventArgs = new LibraryStructureChangeEventArgs();
            eventArgs.IsForceAddItem = true;
            Library.Update(deviceItem, eventArgs);
            RaiseLibraryStructureChanged(eventArgs);
        }
        #endregion

        private void SignalItemsRemoved(IVisualMediaItem itemRemoved)
        {
            var eventArgs = new LibraryStructureChangeEventArgs();
            eventArgs.DetectedItemsChanges.RemovedItems.Add(itemRemoved);

            // We need to check if any album have changed.
            DeviceAlbum<T> deviceAlbum;
            // Climbs from the file's folder until it reaches an album that still exists. Each
            // missing folder on the way is reported as a removed list.
            IFolderPath currentFolder = itemRemoved.FilePath.Parent;
            while (currentFolder != null && !currentFolder.IsRoot)
            {
                bool result = Library.TryGetAlbum(currentFolder, out deviceAlbum);
                if (result) break;

                var listRef = DeviceVisualMediaLibrary<T>.GenerateAlbumId(currentFolder);
                var change = new ListStructureChange() 
                {
                    ListId = listRef as Torrora.Media.Common.IntegerMediaId,
                    ChangeType = ListChangeType.ListRemoved
                };
                eventArgs.DetectedListChanges.Add(change);
                currentFolder = currentFolder.Parent;
            }

            RaiseLibraryStructureChanged(eventArgs);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// When files get added, removed, or updated on a device, the library is
    /// not updated as we assume it is more write/query oriented. Therefore,
    /// we need a mechanism to optimally append/remove/update files to synchronize
    /// on the desktop without having to access the device for each operation.
    /// </summary>
    internal class DeviceDocsLibraryUpdater : DeviceVisualMediaLibraryUpdater<DeviceDocument>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="library">The document library</param>
        /// <param name="device">The device the library belongs to</param>
        public DeviceDocsLibraryUpdater(DeviceVisualMediaLibrary<DeviceDocument> library, IGallaViaInfo device)
            : base(library, device)
        {
        }

        protected override DeviceDocument ConvertDesktopItemToDeviceItem(IMediaItem desktopMediaItem, IFullPath destinationPath, IMediaItemProvider album, DateTime timeAdded)
        {
            var desktopDocument = desktopMediaItem as DesktopDocument;

            if (desktopDocument == null)
            {
                return null;
            }

            return DeviceDocument.BuildDeviceDocumentFromDesktopMediaItem(desktopDocument, destinationPath, album, timeAdded);
        }
    }
}
