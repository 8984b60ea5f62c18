using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// This singleton class is responsible for providing file system instances that are
    /// instances of <c>DftpFileSystem</c>.
    /// </summary>
    public class DftpFileSystemFactory : IFileSystemFactory
    {
        #region Construction and cleanup

        /// <summary>
        /// Create a new instance of the class.
        /// </summary>
        protected DftpFileSystemFactory()
        {
            _fileSystems = new Dictionary<string, IFileSystem>();
        }

        /// <summary>
        /// The dynamic .NET constructor for the singleton instance of the class;
        /// used for registering the static singleton instance with the file system selector singleton.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Need specialized class constructor because generic collection cannot be initialized inline.")]
        static DftpFileSystemFactory()
        {
            // Runs once, on first use of the type, so the factory is registered with
            // FileSystemSelector before Instance can be read.
            _instance = new DftpFileSystemFactory();
            FileSystemSelector.Instance.Register(_instance);
        }

        #endregion

        #region IFileSystemFactory Members

        public bool TryCreateFileSystem(string pathDescriptor, out IFileSystem fileSystem)
        {
            fileSystem = null;

            // Only rooted original paths can match; null, empty or relative descriptors are
            // rejected before the lock is taken.
            if (String.IsNullOrEmpty(pathDescriptor) || !DftpFileSystem.IsRootedOriginalPath(pathDescriptor))
            {
                return false;
            }

            lock (_fileSystemsLock)
            {
                // The longest registered key that is a whole-segment prefix wins, so overlapping
                // registered paths resolve to the most specific file system.
                string bestPath = null;
                foreach (string path in _fileSystems.Keys)
                {
                    // A key matches the path itself and paths below it, not longer sibling names
                    // that share its text.
                    if (IsPathPrefix(path, pathDescriptor) && (bestPath == null || path.Length > bestPath.Length))
                    {
                        bestPath = path;
                    }
                }

                if (bestPath != null)
                {
                    fileSystem = _fileSystems[bestPath];
                }
            }

            return (fileSystem != null);
        }

        public void DeregisterAll()
        {
            // Implementers of IFileSystemFactory should use a lock around this business.
            lock (_fileSystemsLock)
            {
                // Only the lookup table is cleared; the file system instances themselves are not
                // disposed here.
                _fileSystems.Clear();
            }
        }

        #endregion

        #region Private/protected members

        private static bool IsPathPrefix(string prefix, string path)
        {
            if (!path.StartsWith(prefix, StringComparison.Ordinal))
            {
                return false;
            }

            if (path.Length == prefix.Length || prefix.Length == 0)
            {
                return true;
            }

            char last = prefix[prefix.Length - 1];
            char next = path[prefix.Length];
            return last == '/' || last == '\\' || next == '/' || next == '\\';
        }

        /// <summary>
        /// Used to register a <c>DftpFileSystem</c> instance for a particular device path with the <c>IFileSystemFactory</c>,
        /// so that the factory can later return the appropriate <c>DftpFileSystem</c> instance for that device path.
        /// </summary>
        /// <param name="dftpFileSystem">An instance of <c>DftpFileSystem</c> that should be returned by the factory when queried.</param>
        /// <param name="path">The DFTP device path to associate with the <c>DftpFileSystem</c> instance for purposes of checking
        /// whether a queried path matches the criteria for returning the <c>DftpFileSystem</c> instance.</param>
        public void Register(IFileSystem dftpFileSystem, string path)
        {
            Validate.ParamNotNull(dftpFileSystem, "dftpFileSystem");

            lock (_fileSystemsLock)
            {
                // Registering the same path again replaces the earlier file system.
                _fileSystems[path] = dftpFileSystem;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Singleton instance of the class.
        /// </summary>
        private static readonly DftpFileSystemFactory _instance;

        /// <summary>
        /// Dictionary to hold the file system instances created by the factory.
        /// </summary>
        private readonly IDictionary<string, IFileSystem> _fileSystems;

        /// <summary>
        /// Lock object for the <c>_fileSystems</c> Dictionary.  Serializes access to the dictionary.
        /// </summary>
        private readonly Object _fileSystemsLock = new Object();

        #endregion

        #region Public properties

        /// <summary>
        /// Singleton instance of the <c>DftpFileSystemFactory</c> class.
        /// </summary>
        public static DftpFileSystemFactory Instance
        {
            get { return _instance; }
        }

        #endregion
    }
}
