namespace Torrora.Common.Filesystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Torrora.Common.Utilities;

    /// <summary>
    /// Base class for a complete filesystem implementation. It provides basic services
    /// like volume information retrieval, getting directories or files contents, as well
    /// as services like copying, deleting, and moving a set of files at a time
    /// </summary>
    public abstract class FileSystem : DisposableBase
    {
        #region Fields
        /// <summary>
        /// Guards every read and write of _cachedVolumeInformation, because Dictionary is not safe
        /// for concurrent writers.
        /// </summary>
        protected readonly object _cachedVolumeLock = new object();
        protected readonly Dictionary<string, IFileVolume> _cachedVolumeInformation = new Dictionary<string, IFileVolume>();

        /// <summary>
        /// The underlying path formatting and transformation implementation supplied by client.
        /// </summary>
        /// <remarks>For example, we may have a playbook implementation that needs to maintain a
        /// reversable C:\ erpsects\project remap to a UNC share of \\share\projects\project
        /// for efficiency reasons for users on remote networked applications.</remarks>
        protected readonly IPathFormatConverter _pathConverter;
        /// <summary>
        /// Both collaborators are checked for null in the constructor, so members can use them
        /// without null checks.
        /// </summary>
        private readonly IPathOperations _pathOperations;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystem" /> class.
        /// </summary>
        /// <param name="pathOperations">The path operations.</param>
        /// <param name="pathConverter">The path converter.</param>
        /// <exception cref="System.ArgumentException">
        /// Thrown when either of the two parameters <i>pathOperations</i>
        /// or <i>pathConverter</i> are null.
        /// </exception>
        internal FileSystem(IPathOperations pathOperations, IPathFormatConverter pathConverter)
        {
            Validate.ParamNotNull(pathOperations, "pathOperations");
            Validate.ParamNotNull(pathConverter, "pathConverter");

            this._pathOperations = pathOperations;
            this._pathConverter = pathConverter;
        }
        #endregion

        #region IPathOperations and IPathFormatConverter
        /// <summary>
        /// Gets the file system specific pattern for retrieving all files.
        /// </summary>
        /// <remarks>For win32, its '*.*', for posix it could be '*', and so on.</remarks>
        public string MatchAllPattern
        {
            get { return _pathOperations.MatchAllPattern; }
        }

        /// <summary>
        /// Converts only one way; the result is not converted back.
        /// </summary>
        public string GetNativePath(string originalPath)
        {
            return _pathConverter.ConvertTo(originalPath);
        }

        /// <summary>
        /// Returns the volume information provider for the given path.
        /// </summary>
        /// <param name="path">Path, such as a full path or partial path.</param>
        /// <returns>An <see cref="IFileVolume"/> instance that represents
        /// information about the volume of the given path.
        /// </returns>
        public virtual IFileVolume GetPathVolume(string path)
        {
            IFileVolume volumeInformation;
            // The root is worked out outside the lock, so the lock covers only the cache lookup
            // and insert.
            var root = GetRootPath(path);

            // note: do not try to GetOrAdd as factory method would invoke quite frequently and at unknown times. Better
            // to simply lock, since volume information retrievals are one time operations.
            lock (_cachedVolumeLock)
            {
                if (!_cachedVolumeInformation.TryGetValue(root, out volumeInformation))
                {
                    // CreateFileVolume runs inside the lock, so a slow volume query holds up every
                    // other caller of GetPathVolume. Each root is created at most once per
                    // instance.
                    volumeInformation = CreateFileVolume(new FolderPath(root));
                    _cachedVolumeInformation[root] = volumeInformation;
                }
            }

            return volumeInformation;
        }

        /// <summary>
        /// Gets a list of directories present in the given directory.
        /// </summary>
        /// <param name="parentDirectory">The directory for which the sub-directories need to be listed.</param>
        /// <returns>A collection of paths representing the sub-directories.</returns>
        /// <exception cref="System.ArgumentException">
        /// This exception is thrown if the supplied path is either
        /// null or empty.
        /// </exception>
        public virtual IEnumerable<string> GetDirectories(string parentDirectory)
        {
            if (string.IsNullOrEmpty(parentDirectory))
            {
                throw new ArgumentException("parentDirectory");
            }

            return ListDirectory(parentDirectory).Folders;
        }

        /// <summary>
        /// Gets a list of directories present in the given directory.
        /// </summary>
        /// <param name="parentDirectory">The directory for which the sub-directories need to be listed.</param>
        /// <param name="recursiveLookup">Whether to do a recursive lookup to obtain all the directories.</param>
        /// <returns>
        /// A collection of paths representing the sub-directories.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// This exception is thrown if the supplied path is either
        /// null or empty.
        /// </exception>
        public virtual IEnumerable<string> GetDirectories(string parentDirectory, bool recursiveLookup)
        {
            if (string.IsNullOrEmpty(parentDirectory))
            {
                throw new ArgumentException("parentDirectory");
            }

            // if non-recursive, simply return
            if (recursiveLookup == false)
            {
                // Non-recursive requests list only the direct children.
                return GetDirectories(parentDirectory);
            }

            // Depth-first walk with an explicit stack, so deep trees do not grow the call stack.
            // Order is last-pushed first, not sorted. A symlink or junction loop would never end.
            var dirStack = new Stack<string>(GetDirectories(parentDirectory));
            var directories = new List<string>();

            // enumerate the root parent's directories for loop depth initialization
            while (dirStack.Count > 0)
            {
                var currentDirectory = dirStack.Pop();
                directories.Add(currentDirectory);
                // Each directory is listed once to collect its children, so the walk costs one
                // listing per folder found.
                foreach (var directory in GetDirectories(currentDirectory))
                {
                    dirStack.Push(directory);
                }
            }

            return directories;
        }

        /// <summary>
        /// Gets a list of files present in the given directory.
        /// </summary>
        /// <param name="parentDirectory">The directory for which the files need to be listed.</param>
        /// <returns>
        /// A collection of paths representing the files.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// This exception is thrown if the supplied path is either
        /// null or empty.
        /// </exception>
        public virtual IEnumerable<string> GetFiles(string parentDirectory)
        {
            if (string.IsNullOrEmpty(parentDirectory))
            {
                throw new ArgumentException("parentDirectory");
            }

            // Only the Files list is used; the folder list from the same listing is thrown away.
            return ListDirectory(parentDirectory).Files;
        }

        /// <summary>
        /// Gets a list of files present in the given directory.
        /// </summary>
        /// <param name="parentDirectory">The directory for which the files need to be listed.</param>
        /// <param name="recursiveLookup">Whether to do a recursive lookup to obtain all the files.</param>
        /// <returns>A collection of paths representing the files.
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// This exception is thrown if the supplied path is either
        /// null or empty.
        /// </exception>
        public virtual IEnumerable<string> GetFiles(
            string parentDirectory,
            bool recursiveLookup)
        {
            if (string.IsNullOrEmpty(parentDirectory))
            {
                throw new ArgumentException("parentDirectory");
            }

            // if non-recursive, simply return
            if (recursiveLookup == false)
            {
                return GetFiles(parentDirectory);
            }

            // otherwise, we need to do a recursive traversal of the folders, and record
            // the files along the way
            var directoryListing = ListDirectory(parentDirectory);
            var directoryStack = new Stack<string>(directoryListing.Folders);
            var fileListing = new List<IEnumerable<string>> { directoryListing.Files };

            // enumerate the entire directory structure
            while (directoryStack.Count > 0)
            {
                var currentDirectory = directoryStack.Pop();
                var currentDirectoryListing = ListDirectory(currentDirectory);
                // Each file list is stored as is and flattened only at the end, which avoids
                // copying lists during the walk.
                fileListing.Add(currentDirectoryListing.Files);

                // add sub-directories that need to be enumerated
                foreach (var directory in currentDirectoryListing.Folders)
                {
                    directoryStack.Push(directory);
                }
            }

            // get them the easy way
            return fileListing.SelectMany(files => files);
        }

        /// <summary>
        /// Determines whether the path specified is relative or not.
        /// </summary>
        /// <param name="path">The file or directory path.</param>
        /// <returns>Returns a value indicating whether the path is relative.</returns>
        public bool IsRelative(string path)
        {
            // we don't technically have relative paths
            path = _pathConverter.ConvertTo(path);
            return !_pathOperations.IsPathRooted(path);
        }

        /// <summary>
        /// Validates the path and returns a result indicating whether the path is valid or not.
        /// </summary>
        /// <param name="path">The path string to be validated.</param>
        /// <returns>
        /// Returns an <see cref="PathValidationResult" /> that represents the result on validation.
        /// </returns>
        public PathValidationResult ValidatePath(string path)
        {
            path = _pathConverter.ConvertTo(path);
            return _pathOperations.ValidatePath(path);
        }

        /// <summary>
        /// Gets the root path of the given path.
        /// </summary>
        /// <param name="path">The file or directory path.</param>
        /// <returns>
        /// Returns the root path as a string.
        /// </returns>
        public string GetRootPath(string path)
        {
            path = _pathConverter.ConvertTo(path);
            var root = _pathOperations.GetRootPath(path);
            // The root is converted back, so a prefixed input gives back a prefixed root. The
            // cache in GetPathVolume keys on this converted-back form.
            return _pathConverter.ConvertBack(root);
        }

        /// <summary>
        /// Gets the parent directory of a given path.
        /// </summary>
        /// <param name="path">The input path.</param>
        /// <returns>
        /// A string representing the parent of the input path.
        /// </returns>
        public string GetParentDirectory(string path)
        {
            path = _pathConverter.ConvertTo(path);
            var parent = _pathOperations.GetParentDirectory(path);
            // The input goes through ConvertTo and the result through ConvertBack, so callers see
            // the same format on both sides.
            return _pathConverter.ConvertBack(parent);
        }

        /// <summary>
        /// Gets the relative path.
        /// </summary>
        /// <param name="basePath">The path from which the path should be relative to.</param>
        /// <param name="fullPath">The full path.</param>
        /// <returns>
        /// Returns a <see cref="string" /> representing the relative path.
        /// </returns>
        public string GetRelativePath(string basePath, string fullPath)
        {
            // No conversion is applied here, unlike most members, so both paths must already be in
            // a form that the path operations understand.
            return _pathOperations.GetRelativePath(basePath, fullPath);
        }

        /// <summary>
        /// Gets the root path for the relative path with respect to the full path.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <param name="relativePath">The relative path on which to use for deriving the root path.</param>
        /// <returns>
        /// Path string representing the root path.
        /// </returns>
        public string GetRootPathForRelativePath(string fullPath, string relativePath)
        {
            // Walks up from the parent of fullPath until the part of fullPath below the current
            // folder equals relativePath. For example, fullPath a\b\c.txt with relativePath
            // b\c.txt stops at a. If no ancestor matches, the loop ends when GetParentDirectory
            // returns null, and null is returned.
            var currentPath = GetParentDirectory(fullPath);
            var relativeTolocal = GetRelativePath(currentPath, fullPath);
            while (!relativePath.Equals(relativeTolocal) && (currentPath = GetParentDirectory(currentPath)) != null)
            {
                relativeTolocal = GetRelativePath(currentPath, fullPath);
            }

            return currentPath;
        }

        /// <summary>
        /// Combines the path with the relative path token to give the full path.
        /// </summary>
        /// <param name="basePath">The starting point directory path.</param>
        /// <param name="relativePath">
        /// Relative path to be concatenated with the base path.
        /// This path doesn't necessarily need to point to a relative path. It can be an
        /// absolute path, in which case the result is just <param>relativePath</param>
        /// </param>
        /// <returns>
        /// Returns a path which is the concatenation of the two sections.
        /// </returns>
        public string GetCombinedPath(
            string basePath,
            string relativePath)
        {
            var sanitizedBasePath = _pathConverter.ConvertTo(basePath);
            // Only the base path is converted; relativePath is passed through unchanged.
            var combinedPath = _pathOperations.GetCombinedPath(sanitizedBasePath, relativePath);
            return _pathConverter.ConvertBack(combinedPath);
        }

        /// <summary>
        /// Extracts the file name portion from the given path.
        /// </summary>
        /// <param name="filePath">Path to break into file name</param>
        /// <returns>
        /// String containing the filename portion of the string
        /// </returns>
        public string GetFileName(string filePath)
        {
            var internalFormat = _pathConverter.ConvertTo(filePath);
            // The name is taken from the converted path and is not converted back.
            return _pathOperations.GetFileName(internalFormat);
        }

        /// <summary>
        /// Gets the file name from file name, extension combination.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="extension">Extension of the file.</param>
        /// <returns>
        /// Returns file name if extension parameter is null or empty.
        /// Returns a concatenated string "fileName.extension" otherwise.
        /// </returns>
        public string GetFileName(string fileName, string extension)
        {
            return _pathOperations.GetFileName(fileName, extension);
        }

        /// <summary>
        /// Parses the string for relevant portions of the file name given the file type.
        /// </summary>
        /// <param name="filePath">The string to use for the parse</param>
        /// <param name="fileName">Name of the file</param>
        /// <param name="fileExtension">The file type to parse into the filename</param>
        public void ParseFileName(string filePath, out string fileName, out string fileExtension)
        {
            var convertedFormat = _pathConverter.ConvertTo(filePath);
            _pathOperations.ParseFileName(convertedFormat, out fileName, out fileExtension);
        }

        /// <summary>
        /// Gets the extension from the input string.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <returns>
        /// String containing the filetype
        /// </returns>
        public string GetFileExtension(string filePath)
        {
            // No conversion, unlike GetFileName; the extension is taken from the path as given.
            return _pathOperations.GetFileExtension(filePath);
        }

        /// <summary>
        /// Determines whether the specified path matches the given set of patterns.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="patterns">The patterns to match. Patterns are of the suffix form '*.dds'.</param>
        /// <returns>Returns whether the path matches the supplied patterns or not.</returns>
        public bool IsPathMatchesPatterns(string path, IEnumerable<string> patterns)
        {
            path = _pathConverter.ConvertTo(path);
            return _pathOperations.IsPathMatchesPatterns(path, patterns);
        }

        /// <summary>
        /// Gets the wild card search pattern given an extension.
        /// </summary>
        /// <remarks>
        /// For win32 based systems, it returns *.extension
        /// </remarks>
        /// <param name="extension">The extension.</param>
        /// <returns>Returns the search pattern as a string type.</returns>
        public string GetExtensionMatchPattern(string extension)
        {
            return _pathOperations.GetExtensionMatchPattern(extension);
        }

        /// <summary>
        /// Normalizes the path component.
        /// </summary>
        /// <param name="pathComponent">The path component.</param>
        /// <returns>Returns a normalized path.</returns>
        public string NormalizePathComponent(string pathComponent)
        {
            pathComponent = _pathConverter.ConvertTo(pathComponent);
            var value = _pathOperations.NormalizePathComponent(pathComponent);
            return _pathConverter.ConvertBack(value);
        }

        /// <summary>
        /// Gets the wild card extensions for the given extensions.
        /// </summary>
        /// <param name="extensions">A comma or semi-colon separated list of extensions.</param>
        /// <returns>
        /// Returns a list of extensions in the form "*.ext" track.
        /// </returns>
        /// <exception cref="System.ArgumentException">Extensions list must be pre-sanitized with explicit comma
        /// terminated list.</exception>
        public IEnumerable<string> GetWildcardExtensions(IEnumerable<string> extensions)
        {
            return _pathOperations.GetWildcardExtensions(extensions);
        }
        #endregion

        #region Validation & Enumeration Methods
        public virtual bool HasInvalidCharacters(string fileName)
        {
            // Checks against file-name characters, which include the path separators, so a full
            // path with separators is reported as invalid. A null fileName throws.
            if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Implementations must return lists that are not null, because the listing members read
        /// Files and Folders without checks.
        /// </summary>
        public abstract DirectoryListing ListDirectory(string parentDirectory);
        #endregion

        #region Private Helpers
        protected bool TryRemovePathAttributes(string filePath, params FileAttributes[] attributes)
        {
            try
            {
                // Any exception, of any type, becomes false, so the cause of the failure is lost.
                RemovePathAttributes(filePath, attributes);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        protected static FileAttributes? GetCombinedAttribute(FileAttributes[] attributes)
        {
            // Null means there is nothing to apply, which is different from the value zero.
            if (attributes.Length == 0)
            {
                return null;
            }

            // OR them all to get a common value, the flags as parameter needs to be single instance of the enumeration
            var replacementMask = attributes[0];
            foreach (var fileAttribute in attributes)
            {
                replacementMask |= fileAttribute;
            }

            return replacementMask;
        }

        public abstract void RemovePathAttributes(string path, params FileAttributes[] attributes);

        protected abstract IFileVolume CreateFileVolume(IFolderPath rootPath);
        #endregion
    }
}
