using System;
using System.ComponentModel;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Represents a Filesystem Volume.
    /// Class holds all the information about a Volume
    /// </summary>
    public class FileVolume : IFileVolume
    {
        #region Fields/Properties

        protected readonly IFolderPath _root;
        private ISystemDriveInfo _driveInfoWrapper;
        private IFileSystemDriveSpace _driveSpace;

        /// <summary>
        /// The Root of the FileVolume
        /// </summary>
        public IFolderPath RootFolder
        {
            get { return _root; }
        }

        #endregion

        /// <summary>
        /// Create a new instance of a FileVolume
        /// </summary>
        /// <param name="rootFolder">
        /// The root folder of the volume
        /// </param>
        public FileVolume(IFolderPath rootFolder)
        {
            Validate.ParamNotNull(rootFolder, "rootFolder");

            _root = rootFolder;
        }

        #region API methods

        /// <summary>
        /// Is the path part of the drive
        /// </summary>
        /// <param name="path">
        /// The path to test
        /// </param>
        /// <returns>
        /// True if the path is part of the volume, false otherwise
        /// </returns>
        public virtual bool IsPartOfVolume(IFullPath path)
        {
            // Both paths must be absolute URIs; a relative or malformed OriginalPath makes the Uri
            // constructor throw.
            var pathToTest = new Uri(path.OriginalPath);
            var volumeUri = new Uri(_root.OriginalPath);
            var pathAbsolutePath = pathToTest.AbsolutePath;
            var volAbsolutePath = volumeUri.AbsolutePath;

            // A shorter path cannot contain the volume prefix, and this also keeps the Substring
            // below in range.
            if (pathAbsolutePath.Length < volAbsolutePath.Length)
            {
                return false;
            }

            // compare the leading part of the test path with the volume path
            string pathToTestVolPathLength = pathAbsolutePath.Substring(0, volumeUri.AbsolutePath.Length);
            // Plain prefix match ignoring case, so a volume "/data" also claims "/database/x"; no
            // separator boundary is checked.
            bool retCode = string.Compare(pathToTestVolPathLength, volumeUri.AbsolutePath, 
                StringComparison.OrdinalIgnoreCase ) == 0;

            return retCode;
        }

        /// <summary>
        /// Get the drive information.
        /// <para>
        /// example usage: if( null == fileVolume.GetDriveInfo() ) don't do anything with drive info object
        /// </para>
        /// </summary>
        /// <returns>
        /// The drive information.
        /// </returns>
        public virtual ISystemDriveInfo GetDriveInfo(DriveRefreshPolicy driveRefreshPolicy)
        {
            // Reload always rebuilds; Cached rebuilds only when nothing is stored, including after
            // a previous failure left it null.
            if (DriveRefreshPolicy.Reload == driveRefreshPolicy || 
                _driveInfoWrapper == null)
            {
                // Cleared first so a failed reload returns null rather than stale info.
                _driveInfoWrapper = null;

                try
                {
                    _driveInfoWrapper = new SystemDriveInfo(_root.NativePath);
                }
                catch (ArgumentException)
                {
                    // occurs for local files systems
                }
            }

            return _driveInfoWrapper;
        }

        /// <summary>
        /// Is the drive fixed.
        /// </summary>
        /// <returns>
        /// true when it is fixed, false otherwise.
        /// </returns>
        public virtual bool IsFixed()
        {
            bool fixedDrive = false;

            // Uses any cached info first and forces a reload only when none is cached.
            ISystemDriveInfo driveInfo = _driveInfoWrapper ?? GetDriveInfo(DriveRefreshPolicy.Reload);

            if (driveInfo != null && System.IO.DriveType.Fixed == driveInfo.DriveType)
            {
                fixedDrive = true;
            }

            return fixedDrive;
        }

        /// <summary>
        /// Check whether drive is available or empty.
        /// Note that a CD ROM for example may be ready but there may be no disk in it.
        /// </summary>
        /// <returns>
        /// true if the cd rom is ready; false otherwise.
        /// </returns>
        public virtual bool IsReady()
        {
            // Always reloads, since readiness such as media in a drive can change between calls;
            // the cast yields null for other ISystemDriveInfo types.
            var driveInfo = GetDriveInfo(DriveRefreshPolicy.Reload) as SystemDriveInfo;
            return driveInfo != null && driveInfo.IsReady;
        }

        /// <summary>
        /// Is the drive type a CDROM
        /// </summary>
        /// <returns>
        /// True if an optical drive, false otherwise
        /// </returns>
        public virtual bool IsCdRom()
        {
            ISystemDriveInfo driveInfo = GetDriveInfo(DriveRefreshPolicy.Cached);

            bool isCdRom = driveInfo != null ? System.IO.DriveType.CDRom == driveInfo.DriveType : false;
            return isCdRom;
        }

        /// <summary>
        /// Is the drive technically a network drive
        /// </summary>
        /// <returns>
        /// True if it is a network drive, false if not
        /// </returns>
        public virtual bool IsNetworkVolume()
        {
            ISystemDriveInfo driveInfo = GetDriveInfo(DriveRefreshPolicy.Cached);

            bool isNetworkDrive = driveInfo != null ? System.IO.DriveType.Network == driveInfo.DriveType : false;

            return isNetworkDrive;
        }

        /// <summary>
        /// Get the drive space object for this drive
        /// </summary>
        /// <param name="driveRefreshPolicy">
        /// Drive refresh policy - specified how the drive space is to be retrieved
        /// </param>
        /// <returns>
        /// An IFileSystemDriveSpace object - Drivespace object is dependent on the underlying drive type
        /// </returns>
        public IFileSystemDriveSpace GetDriveSpace(DriveRefreshPolicy driveRefreshPolicy)
        {
            if (DriveRefreshPolicy.Reload == driveRefreshPolicy ||
                _driveSpace == null)
            {
                // Reload or an empty cache goes to the virtual overload, which may throw when the
                // drive is not ready; the cache is then left unchanged.
                _driveSpace = GetDriveSpace();
            }

            return _driveSpace;
        }

        #endregion

        #region Implementation methods

        /// <summary>
        /// Return the Drive space for the volume.
        /// </summary>
        /// <returns>
        /// The drive space.
        /// default does a check for drive readiness before loading space
        /// etc value.
        /// </returns>
        /// <exception cref="Torrora.Common.Filesystem.DriveNotReadyException">
        /// If the drive is not ready
        /// </exception>
        protected virtual IFileSystemDriveSpace GetDriveSpace()
        {
            if (IsReady())
            {
                UInt32 sectorsPerCluster;
                UInt32 bytesPerSector;
                UInt32 numberOfFreeClusters;
                UInt32 totalNumberOfClusters;

                Boolean success = NativeMethods.GetDiskFreeSpace(_root.NativePath, out sectorsPerCluster,
                    out bytesPerSector, out numberOfFreeClusters, out totalNumberOfClusters);

                if (false == success)
                {
                    throw new Win32Exception();
                }

                // Cluster size in bytes; for example 8 sectors of 512 bytes gives 4096, and
                // 1,000,000 free clusters give 4,096,000,000 free bytes.
                UInt32 wordBytes = checked(sectorsPerCluster * bytesPerSector);
                // Widening to Int64 before multiplying keeps volumes over 4 GB from overflowing
                // the 32-bit product; checked still throws on a true overflow.
                Int64 freeSpace = checked(unchecked((Int64) wordBytes) * unchecked((Int64) numberOfFreeClusters));
                Int64 capacity = checked(unchecked((Int64) wordBytes) * unchecked((Int64) totalNumberOfClusters));

                // The cluster size must fit in Int32 or this throws OverflowException.
                return new DriveSpace(capacity, freeSpace, checked((Int32) wordBytes));
            }

            throw new DriveNotReadyException();
        }

        /// <summary>
        /// True when the path lies under the root folder (its path starts with the root's path, ignoring case).
        /// </summary>
        protected static bool StartsWithRootFolder(IFullPath path, IFolderPath rootFolder)
        {
            return path.OriginalPath.StartsWith(rootFolder.OriginalPath, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
