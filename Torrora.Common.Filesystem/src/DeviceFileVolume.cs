using System.IO;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Represents a Device File System volume e.g. MTP (Media Transfer Protocol) device
    /// </summary>
    public class DeviceFileVolume : FileVolume
    {
        /// <summary>
        /// Create a device file system volume.
        /// </summary>
        /// <param name="rootFolder">
        /// </param>
        public DeviceFileVolume(IFolderPath rootFolder)
            : base(rootFolder)
        {
        }

        /// <summary>
        /// Returns <code>true</code> if and only if the argument is a prefix of this file system entry's absolute pathname.
        /// </summary>
        /// <param name="path">
        /// a pathname prefix
        /// </param>
        /// <returns>
        /// <code>true</code> if the argument is a prefix; <code>false</code> otherwise.
        /// </returns>
        public override bool IsPartOfVolume(IFullPath path)
        {
            // Uses folder ancestry instead of the URI prefix match, since device paths are not
            // treated as drive-letter or UNC URIs.
            return FolderPath.IsAncestor(path, _root);
        }

        /// <summary>
        /// Always returns <code>false</code> because is no drive info on a device.
        /// </summary>
        /// <returns>
        /// <code>false</code>
        /// </returns>
        public override bool IsFixed()
        {
            return false;
        }

        public override bool IsReady()
        {
            // Readiness is taken to mean the root folder exists, since a device has no DriveInfo;
            // a not-ready device reads as false.
            try
            {
                return RootFolder.IsFolderExists;
            }
            catch (DriveNotReadyException)
            {
            }

            return false;
        }

        /// <summary>
        /// Always returns false because is no drive info on a device.
        /// </summary>         
        /// <returns>
        /// false.
        /// </returns>
        public override bool IsCdRom()
        {
            return false;
        }

        /// <summary>
        /// Always returns null because is no drive info on a device.
        /// </summary>
        /// <param name="driveRefreshPolicy">
        /// </param>
        /// <returns>
        /// null.
        /// </returns>
        public override ISystemDriveInfo GetDriveInfo(DriveRefreshPolicy driveRefreshPolicy)
        {
            return null;
        }

        /// <inheritdoc />
        protected override IFileSystemDriveSpace GetDriveSpace()
        {
            // Yields null when the root's FileSystemInfo does not implement IFileSystemDriveSpace.
            return RootFolder.FileSystemInfo as IFileSystemDriveSpace;
        }
    }
}
