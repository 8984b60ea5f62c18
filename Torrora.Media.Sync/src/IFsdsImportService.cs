using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Common;
using Torrora.Media.Sync.SyncProviders;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// File-system service that imports items from the device into a desktop folder.
    /// </summary>
    public interface IFsdsImportService : IFsdsService
    {
        #region Event Properties

        /// <summary>
        /// Gets and sets the import path, which is the root path where the imported items will be placed.
        /// If the value has changed since the last time the value was set, a PropertyChanged event will
        /// be emitted.  Logs if the import attempt is unsuccessful.
        /// </summary>
        IFolderPath ImportPath { get; set; }

        /// <summary>
        /// Availability of the import destination, exposed as properties that raise change events.
        /// </summary>
        bool IsDestinationDriveAvailable { get; }
        bool IsDestinationFolderAvailable { get; }
        bool IsDestinationDriveGallaViaDrive { get; }

        #endregion

        #region Non-Event Properties

        /// <summary>
        /// Gets and sets the IsManagedItemsVisible setting.
        /// </summary>
        bool IsManagedItemsVisible { get; set; }

        /// <summary>
        /// Gets or sets a setting whether only camera items are visible.
        /// </summary>
        bool IsOnlyCameraItemsVisible { get; set; }

        #endregion

        #region Operations

        /// <summary>
        /// Every file item on the device, managed or not.
        /// </summary>
        IList<IFsdsFileItem> GetAllFileItemsOnDevice();

        IList<IFsdsFileItem> GetUnmanagedFileItemsOnDevice();

        /// <summary>
        /// Maps imported files to the device files they came from, for items not yet removed from
        /// the device.
        /// </summary>
        IDictionary<IFilePath, IFilePath> GetImportedFilesStillOnDevice();

        bool DeleteFilesAfterImporting { get; set; }
        
        bool IsItemManaged(IFsdsFileItem item);

        bool IsImportableItem(IFsdsFileItem item);
        /// <summary>
        /// Reason the folder cannot be used, returned instead of throwing.
        /// </summary>
        AddFolderFailureReason IsValidImportFolder(IFolderPath path);

        #endregion

    }
}
