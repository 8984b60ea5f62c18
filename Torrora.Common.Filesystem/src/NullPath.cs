namespace Torrora.Common.Filesystem
{
    using System;
    using System.IO;
    using System.Reflection;

    using Torrora.Common.Filesystem.Native;
    using Torrora.Common.Utilities.Attributes;

    /// <summary>
    /// A special class representing a null path. Active path methods will not throw
    /// an exception, but instead returns a successful result that doesn't perform
    /// an operation.
    /// </summary>
    /// /// <seealso cref="Torrora.Common.Filesystem.IFilePath" />
    /// /// <seealso cref="Torrora.Common.Filesystem.IFullPath" />
    public sealed class NullPath : IFilePath, IFullPath
    {
        #region IFilePath

        /// <summary>
        /// Gets the nul equivalent of a file name. i.e. NullFile
        /// </summary>
        /// <returns>
        /// Returns the single string NullFile, as does not physically exist in any path.
        /// </returns>
        public string FileName
        {
            get
            {
                // A fixed placeholder name that names no real file. Callers that show or compare
                // names get the same value from every NullPath.
                return "NullFile";
            }
        }

        /// <summary>
        /// Gets the nul equivalent of a file name without its extension. i.e. return NullFile
        /// </summary>
        /// <returns>
        /// Returns the single string NullFile, as does not physically exist in any path.
        /// </returns>
        public string FileNameWithoutExtension
        {
            get
            {
                // Matches FileName because the placeholder has no extension part to strip.
                return "NullFile";
            }
        }

        /// <summary>
        /// Gets the nul equivalent of a file extension. i.e. nul
        /// </summary>
        /// <value>
        /// The string nul equivalent of window's concept of file extension.
        /// </value>
        [NotNull]
        public string FileExtension => "nul";

        /// <summary>
        /// Attempts to gets the length of a file in bytes. A bool is returned to signal
        /// success/failure and the out param <i>size</i> contains the size in bytes.
        /// </summary>
        /// <param name="size">Out param that stores the file size in bytes.</param>
        /// <returns>
        /// Returns a bool representing whether the retrieval of file size was successful.
        /// </returns>
        /// <remarks>This overload of <see cref="TryGetFileSizeInBytes(out long)" /> assumes a default
        /// refresh policy of <see cref="FileInfoRefreshPolicy.Default" />.
        /// </remarks>
        public bool TryGetFileSizeInBytes(out long size)
        {
            // Reports failure with a size of zero, so a caller that ignores the result still reads
            // a harmless value.
            size = 0;
            return false;
        }

        /// <summary>
        /// Attempts to gets the length of a file in bytes. A bool is returned to signal
        /// success/failure and the out param <i>size</i> contains the size in bytes.
        /// </summary>
        /// <param name="policy">The refresh policy for method.</param>
        /// <param name="size">Out param that stores the file size in bytes.</param>
        /// <returns>
        /// Returns a bool representing whether the retrieval of file size was successful.
        /// </returns>
        public bool TryGetFileSizeInBytes(FileInfoRefreshPolicy policy, out long size)
        {
            // Same outcome as the overload without a policy; the policy is ignored because nothing
            // is ever read.
            size = 0;
            return false;
        }

        /// <summary>
        /// Attempts to set the last write time to UTC.
        /// </summary>
        /// <param name="creationTime">The creation time.</param>
        /// <returns>
        /// Returns a bool representing success or failure of attempted write.
        /// </returns>
        /// <remarks>Since this is a nul path, the operation fails by default.</remarks>
        public bool TrySetLastWriteTimeUtc(DateTime creationTime)
        {
            // Returns false rather than true, so callers never believe a time was stored on a path
            // that does not exist.
            return false;
        }

        /// <summary>
        /// Deletes a file located under the path.
        /// <param>
        /// Since the path is nul, no file is deleted.
        /// </param>
        /// </summary>
        public void Delete()
        {
            // nop
        }

        /// <summary>
        /// Attempts to delete the file located under the path.
        /// <param>
        /// Since the path is nul, no file is deleted.
        /// </param>
        /// </summary>
        /// <remarks>No file operations are performed.</remarks>
        public bool TryDelete()
        {
            // Reports failure even though nothing is left to delete, which keeps it consistent
            // with Exists and IsFileExists being false.
            return false;
        }

        /// <summary>
        /// Moves file under the path to the given destination.
        /// </summary>
        /// <param name="destinationPath">The fully destination path.</param>
        /// <remarks>Since the path is nul, there is no file to move.</remarks>
        public void Move(IFullPath destinationPath)
        {
            // nop
        }

        /// <summary>
        /// Moves file under the path to the given destination.
        /// </summary>
        /// <param name="destinationPath">The fully destination path.</param>
        /// <param name="moveFileFlags">Flags that specify how to move the file.</param>
        /// <remarks>Since the path is nul, there is no file to move.</remarks>
        public void Move(IFullPath destinationPath, MoveFileFlags moveFileFlags)
        {
            // nop
        }

        /// <summary>
        /// Attempts to moves file under the path to the given destination and returns
        /// a bool indicating the status of the move operation.
        /// </summary>
        /// <param name="destinationPath">The fully qualified destination path.</param>
        /// <returns>
        /// Returns a bool indicating whether the operation was successful.
        /// </returns>
        /// <remarks>Since the path is nul, there is no file to move.</remarks>
        public bool TryMove(IFullPath destinationPath)
        {
            // Always false; callers checking the result must not assume the destination now holds
            // a file.
            return false;
        }

        /// <summary>
        /// Attempts to moves file under the path to the given destination and returns
        /// a bool indicating the status of the move operation.
        /// </summary>
        /// <param name="destinationPath">The fully qualified destination path.</param>
        /// <param name="flags">Flags to use in conjunction with move operation.</param>
        /// <returns>
        /// Returns a bool indicating whether the operation was successful.
        /// </returns>
        /// <remarks>Since the path is nul, there is no file to move.</remarks>
        public bool TryMove(IFullPath destinationPath, MoveFileFlags flags)
        {
            // The flags are ignored, and the result matches the overload without flags.
            return false;
        }

        /// <summary>
        /// Copies a file under the given path to desitnation file.
        /// </summary>
        /// <param name="destination">Destination file path.</param>
        /// <remarks>Since the path is nul, there is no file to copy.</remarks>
        public void CopyTo(IFilePath destination)
        {
            // nop
        }

        /// <summary>
        /// Copies a file under the given path to desitnation file.
        /// </summary>
        /// <param name="destination">Destination file path.</param>
        /// <param name="overwrite">true to overwrite file if exists.</param>
        /// <remarks>Since the path is nul, there is no file to copy.</remarks>
        public void CopyTo(IFilePath destination, bool overwrite)
        {
            // nop
        }

        /// <summary>
        /// Opens a System.IO.Stream for the file located at the IFilePath.
        /// </summary>
        /// <returns>
        /// Returns a Stream.Null equivalent, for the nul path.
        /// </returns>
        /// <param name="fileMode">The file mode.</param>
        /// <param name="fileAccess">The file access.</param>
        public Stream OpenFile(FileMode fileMode, FileAccess fileAccess)
        {
            // Stream.Null accepts writes and discards them, and reads return end of stream. The
            // mode and access arguments have no effect, so an attempt to open an existing file
            // still succeeds.
            return Stream.Null;
        }

        /// <summary>
        /// /// Opens a System.IO.Stream for the file located at the IFilePath.
        /// </summary>
        /// <returns>
        /// Returns a Stream.Null equivalent, for the nul path.
        /// </returns>
        /// <param name="fileMode">The file mode.</param>
        /// <param name="fileAccess">The file access.</param>
        /// <param name="fileShare">The file share.</param>
        public Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            // Same as the overload without a share mode; the share mode is ignored.
            return Stream.Null;
        }
        #endregion

        #region IFullPath

        /// <summary>
        /// Gets the original path, as originally supplied for the instance.
        /// No normalization to the original string is performed. See the
        /// property <see cref="IFilePath.NativePath" />, that makes necessary
        /// replacements to convert the path in native format, for win32
        /// standard filesystem API calls.
        /// </summary>
        /// <remarks>Returns an empty string since its a null path.</remarks>
        public string OriginalPath
        {
            get
            {
                // An empty string rather than null, so string operations on the result do not
                // throw.
                return string.Empty;
            }
        }

        /// <summary>
        /// /// Gets the TORRORA native path, specifically a normalized TORRORA specific path string.
        /// If the path originally points to a physical file under the local or shared disk
        /// file system, this property normalizes the path to a physical win32 equivalent path.
        /// In other cases, it translates the file prefix to an equivalent TORRORA native prefix.
        /// This property is primarily for use with interop into win32 API.
        /// </summary>
        /// <remarks>
        /// Since this is a null path, we return an empty string.
        /// </remarks>
        public string NativePath
        {
            get
            {
                // Empty, matching OriginalPath; passing it to a win32 call will not reach any real
                // file.
                return string.Empty;
            }
        }

        /// <summary>
        /// Attempts to get a <see cref="IFolderPath" /> equivalent of the given path.
        /// </summary>
        /// <remarks>If its a file path, the parent is going to be directory component part
        /// that represents the parent directory of the file. If its a directory path, we
        /// merely ascend the directory hierarchy. If this is a root path (C:\ on win32 or
        /// a UNC share path), its own parent folder is returned.</remarks>
        /// <summary>
        /// Information of no file: zero size and the earliest dates.
        /// </summary>
        public IFileSystemInfo FileSystemInfo
        {
            get { return new Win32FileSystemInfo(); }
        }

        public IFolderPath Parent
        {
            get
            {
                // Each call builds a new FolderPath over an empty string, so two reads never
                // return the same instance.
                return new FolderPath(string.Empty);
            }
        }

        /// <summary>
        /// Gets the volume that this path belongs to. If the path is to a remote file
        /// system, the <see cref="IFileVolume" /> would represent an instance that
        /// holds information about the volume where physically hosted. If the path is
        /// to a local directory, the volume is a super set of all aggregate resources
        /// present on all local disks and RAID partitions.
        /// </summary>
        public IFileVolume Volume
        {
            get
            {
                // Each call builds a new volume over an empty folder path. Volume values come from
                // FileVolume applied to that empty path.
                return new FileVolume(new FolderPath(string.Empty));
            }
        }
        #endregion

        #region IFilePath & IFolderPath

        /// <summary>
        /// Gets a value indicating whether the file that the path points to exists or not.
        /// If the path points to a directory, this property returns false.
        /// </summary>
        public bool IsFileExists
        {
            get
            {
                // False, and IsFolderExists is false too, so a NullPath counts as neither a file
                // nor a folder.
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the folder that the path points to exists or not.
        /// If the path points to a file, this property returns false.
        /// </summary>
        public bool IsFolderExists
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the path is pointing to a root path or not.
        /// A root path on a stand-alone desktop may just be a disk volume, such as
        /// C:\. On remote shares (a la network storage) filesystems, this is the UNC share path.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                // Not a root, even though RootFolderPath returns a real drive root.
                return false;
            }
        }

        /// <summary>
        /// Gets the type of path. Depending on the context, it may be a file path or a folder path.
        /// This is only helpful in situations when absolute paths are supplied to the system.
        /// </summary>
        public PathType PathType
        {
            get
            {
                // PathType.Null lets callers spot this instance without a type check.
                return PathType.Null;
            }
        }

        /// <summary>
        /// Gets the path string, relative to the root of the filesystem.
        /// </summary>
        /// <remarks>Since its a null path, we return an empty string.</remarks>
        public string PathRelativeToRoot
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a null file system path.
        /// A null file system path is one that essentially does not physically reside anywhere,
        /// and is invalid in all aspects. However, we treat null, empty, and invalid paths as
        /// valid instances of <see cref="IFilePath" />
        /// </summary>
        public bool Exists
        {
            get
            {
                // Always false, although ValidatePath reports Valid; a valid path here does not
                // imply an existing one.
                return false;
            }
        }

        /// <summary>
        /// Gets the root folder path that the path points to.
        /// </summary>
        /// <remarks>In current execution scenario, we return the driver drive letter where the
        /// code is running since the path is a nul path.</remarks>
        public IFolderPath RootFolderPath
        {
            get
            {
                // Unlike the other members, this reads the real file system: it returns the root
                // of the volume that holds the running assembly, for example C:\ for an assembly
                // under C:\tools. The result depends on where the program runs.
                var driveLetter = Directory.GetDirectoryRoot(Assembly.GetExecutingAssembly().Location);
                return new FolderPath(driveLetter);
            }
        }

        /// <summary>
        /// Gets the path attributes.
        /// </summary>
        public FileAttributes GetPathAttributes()
        {
            // Normal is returned as a neutral value, since no file exists to carry attributes.
            return FileAttributes.Normal;
        }

        /// <summary>
        /// Adds path attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public void AddPathAttributes(params FileAttributes[] attributes)
        {
            // nop
        }

        /// <summary>
        /// Removes path attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public void RemovePathAttributes(params FileAttributes[] attributes)
        {
            // nop
        }

        /// <summary>
        /// Validates the path and returns a result indicating whether the path is valid or not.
        /// </summary>
        /// <returns>
        /// Returns a <see cref="PathValidationResult" /> that represents an enumeration of all
        /// possible validation errors. For example, a path may so happen to be null, or may not be
        /// rooted, or may contain illegal characters, or windows invalid path types. the return
        /// value is a union of all error flags.
        /// </returns>
        /// <remarks>A null path returns success since its valid to point to a destination nothing.</remarks>
        public PathValidationResult ValidatePath()
        {
            // Valid is returned so that validation checks do not reject the null path before its
            // no-op operations run.
            return PathValidationResult.Valid;
        }

        /// <summary>
        /// Normalizes the path component.
        /// </summary>
        /// <param name="pathComponent">The path component.</param>
        /// <returns>
        /// returns an empty string, since we have a nul path.
        /// </returns>
        public string NormalizePathComponent(string pathComponent)
        {
            // The input is ignored; every component maps to an empty string.
            return string.Empty;
        }
        #endregion
    }
}
