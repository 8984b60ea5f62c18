/*
 * Adds two drive-space reports into a single total, so that two volumes can report space as one
 * drive.
 */
namespace Torrora.Common.Filesystem
{
    using System;
    using Utilities;

    public static class DriveSpaceExtensions
    {
        public static IFileSystemDriveSpace Combine(this IFileSystemDriveSpace firstDriveSpace, IFileSystemDriveSpace secondDriveSpace)
        {
            // Reports with different cluster sizes or maximum file sizes are rejected through
            // Validate; the result takes its cluster size from the first.
            Validate.AssertIsTrue<InvalidOperationException>(firstDriveSpace.BytesPerCluster == secondDriveSpace.BytesPerCluster);
            Validate.AssertIsTrue<InvalidOperationException>(firstDriveSpace.MaxFileSize      == secondDriveSpace.MaxFileSize     );
            
            // The checked sums throw OverflowException rather than wrapping to a wrong total.
            var capacityBytes = checked(firstDriveSpace.CapacityBytes + secondDriveSpace.CapacityBytes);
            var freeBytes     = checked(firstDriveSpace.FreeBytes     + secondDriveSpace.FreeBytes);

            return new DriveSpace(capacityBytes, freeBytes, firstDriveSpace.BytesPerCluster);
        }
    }
}
