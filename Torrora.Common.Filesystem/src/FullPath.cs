/*
 * FullPath is the base for file and folder paths. The constructor picks an IFileSystem through
 * FileSystemSelector and rejects any path that does not validate. It then keeps the string exactly
 * as given in OriginalPath. The object stores only these two values, and every query passes
 * OriginalPath to the file system at call time. Equality and hashing compare OriginalPath without
 * regard to case.
 */
using System;
using System.IO;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    public class FullPath : IFullPath, IFileSystemObject
    {
        public FullPath(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            // If no factory accepts the path, FileSystemNotReadyException propagates from here.
            FileSystem = FileSystemSelector.Instance.SelectFileSystem(path);
            if (FileSystem.ValidatePath(path) != PathValidationResult.Valid)
            {
                // Any result other than Valid is rejected, with no message saying which check
                // failed.
                throw new ArgumentOutOfRangeException();
            }

            OriginalPath = path;
        }

        /// <summary>
        /// The explicit implementation lets extension helpers reach the file system through
        /// IFileSystemObject while the class property stays protected.
        /// </summary>
        IFileSystem IFileSystemObject.FileSystem
        {
            get { return FileSystem; }
        }

        protected IFileSystem FileSystem
        {
            get;
            private set;
        }

        public string OriginalPath
        {
            get;
            private set;
        }

        public string NativePath
        {
            get { return FileSystem.GetNativePath(OriginalPath); }
        }

        public IFolderPath Parent
        {
            get
            {
                string parentPath = FileSystem.GetParentDirectory(OriginalPath);
                // A null or empty parent, as for a root, gives null instead of a FolderPath.
                return !string.IsNullOrEmpty(parentPath) ? new FolderPath(parentPath) : null;
            }
        }

        public IFileVolume Volume
        {
            get { return FileSystem.GetPathVolume(OriginalPath); }
        }

        public bool IsFileExists
        {
            get { return FileSystem.IsFile(OriginalPath); }
        }

        public bool IsFolderExists
        {
            // Roots count as existing folders without asking the file system.
            get { return IsRoot || FileSystem.IsFolder(OriginalPath); }
        }

        public bool IsRoot
        {
            // Both sides are upper-cased so the comparison ignores case. For example, "c:\"
            // matches when the root path comes back as "C:\".
            get { return String.CompareOrdinal(OriginalPath.ToUpperInvariant(), FileSystem.GetRootPath(OriginalPath).ToUpperInvariant()) == 0; }
        }

        public PathType PathType
        {
            get { return FileSystem.GetPathType(OriginalPath); }
        }

        public string PathRelativeToRoot
        {
            get { return FileSystem.GetRelativePath(FileSystem.GetRootPath(OriginalPath), OriginalPath); }
        }

        public bool Exists
        {
            get { return FileSystem.Exists(OriginalPath); }
        }

        public IFolderPath RootFolderPath
        {
            get { return new FolderPath(FileSystem.GetRootPath(OriginalPath)); }
        }

        public IFileSystemInfo FileSystemInfo
        {
            get
            {
                return FileSystem.GetFileSystemInfo(OriginalPath);
            }
        }

        public FileAttributes GetPathAttributes()
        {
            // The Cached policy may return attributes that do not yet reflect recent changes.
            return FileSystem.GetPathAttributes(OriginalPath, FileInfoRefreshPolicy.Cached);
        }

        public void AddPathAttributes(params FileAttributes[] attributes)
        {
            // A null or empty attribute list does nothing and never reaches the file system.
            if (attributes == null || attributes.Length == 0)
            {
                return;
            }

            FileSystem.AddPathAttributes(OriginalPath, attributes);
        }

        public void RemovePathAttributes(params FileAttributes[] attributes)
        {
            if (attributes == null || attributes.Length == 0)
            {
                return;
            }

            FileSystem.RemovePathAttributes(OriginalPath, attributes);
        }

        public PathValidationResult ValidatePath()
        {
            return FileSystem.ValidatePath(OriginalPath);
        }

        public string NormalizePathComponent(string pathComponent)
        {
            return FileSystem.NormalizePathComponent(pathComponent);
        }

        public override string ToString()
        {
            return OriginalPath;
        }

        public override bool Equals(object obj)
        {
            // Only FullPath instances can be equal. Other IFullPath implementations always compare
            // unequal, and differently spelled strings for one location also differ.
            FullPath other = obj as FullPath;
            if (other == null)
            {
                return false;
            }

            int comparisonResult = String.Compare(OriginalPath, other.OriginalPath, StringComparison.OrdinalIgnoreCase);
            return comparisonResult == 0;
        }

        public override int GetHashCode()
        {
            // Upper-casing keeps the hash consistent with the case-insensitive Equals. For
            // example, "C:\A" and "c:\a" hash the same.
            return OriginalPath.ToUpperInvariant().GetHashCode();
        }
    }
}
