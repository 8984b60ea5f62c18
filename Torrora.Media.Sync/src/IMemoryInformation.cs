using Torrora.Common.Filesystem;
using Torrora.Media.Device;
using Torrora.Media.FileSystem;
using Torrora.Media.Source;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// An immutable object that at any time represents the memory state of all drives
    /// in a device.
    /// </summary>
    public interface IMemoryInformation
    {
        /// <summary>
        /// Gets the amount that the user has selected to sync.
        /// </summary>
        long SyncSize { get; }

        /// <summary>
        /// Gets the amount of data that exceeds the free space on the device.
        /// </summary>
        long ExceededSpace { get; }

        /// <summary>
        /// Gets the amount of memory free on the device.
        /// </summary>
        long FreeSize { get; }

        /// <summary>
        /// Gets the amount of memory used on the device.
        /// </summary>
        long UsedSize { get; }

        /// <summary>
        /// Gets the amount of memory currently in use combine the free space available
        /// </summary>
        long Capacity { get; }

        /// <summary>
        /// Gets the amount of memory within the device itself that is available for use.
        ///
        /// Note that the method IGallaViaMediaItemController.GetDeviceCapacity(bool) can be
        /// used to obtain the amount of memory of any drive.
        /// </summary>
        long InternalCapacity { get; }

        /// <summary>
        /// Gets the amount of memory on the device that would be occupied if all changes
        /// were committed to the device.
        /// </summary>
        long ActualSize { get; }

        /// <summary>
        /// Gets the value indicating whether or not the selection fits the available space.
        /// </summary>
        bool SelectionFitsAvailableSpace { get; }

        /// <summary>
        /// Gets the value indicating whether or not the selection will fit the device, meaning
        /// whether it fits both the device memory plus any additional memory on installed memory
        /// cards.  This not only is the negation of the SelectionFitsAvailableSpace, but it also
        /// returns False if the drive space determinations are not yet complete.
        /// </summary>
        bool DiskFull { get; }

        /// <summary>
        /// Size of the current selection.
        /// </summary>
        long SelectedSize { get; }

        /// <summary>
        /// Space usable on the device after accounting for pending changes.
        /// </summary>
        long AvailableSize { get; }

        /// <summary>
        /// Space left for the selection after items already counted are taken into account.
        /// </summary>
        long AvailableSizeForSelection { get; }

        /// <summary>
        /// Raw free space reported by the drive.
        /// </summary>
        long DriveFreeSpace { get; }

        /// <summary>
        /// Size of selected items already present on the device.
        /// </summary>
        long ExistingSize { get; }

        /// <summary>
        /// Size of the items scheduled for deletion.
        /// </summary>
        long ToBeDeletedSize { get; }

        /// <summary>
        /// Space released once the deletions are committed.
        /// </summary>
        long FreedSize { get; }

        /// <summary>
        /// Combines the memory data of this instance with the memory data of another instance
        /// and returns a new instance containing the combined memory data.
        /// </summary>
        /// <param name="memoryInformation">The memory information instance to combine with this instance.
        /// </param>
        /// <returns>An IMemoryInformation instance containing the combined memory data.</returns>
        MemoryInformation Combine(IMemoryInformation memoryInformation);

        /// <summary>
        /// Determines if the original instance is using the specified drive.
        /// </summary>
        /// <param name="drive">The drive to determine if it is being used.</param>
        /// <returns>True if the drive is being used, False otherwise.</returns>
        bool IsUsingDrive(IDriveInfo drive);
    }
}
