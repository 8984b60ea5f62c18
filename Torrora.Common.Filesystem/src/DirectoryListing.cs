using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Represents the result of obtaining the files and folders present
    /// within the given parent directory.
    /// </summary>
    public class DirectoryListing : IEnumerable<IFullPath>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryListing" /> class.
        /// </summary>
        public DirectoryListing()
        {
            // Both lists start empty so callers and implementations of ListDirectory can add
            // entries without null checks.
            Files = new List<string>();
            Folders = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryListing" /> class.
        /// </summary>
        /// <param name="seed">
        /// The <see cref="DirectoryListing" /> for cloning the values as a starting seed.
        /// </param>
        public DirectoryListing(DirectoryListing seed)
        {
            // The seed's lists are copied into new lists, so later additions to this instance
            // never change the seed and the reverse also holds. A null seed throws here.
            Files = new List<string>(seed.Files);
            Folders = new List<string>(seed.Folders);
        }

        /// <summary>
        /// Gets a list of files present in the given directory.
        /// </summary>
        public IList<string> Files { get; private set; }

        /// <summary>
        /// Gets a list of folders present in the given directory.
        /// </summary>
        public IList<string> Folders { get; private set; }

        private readonly string _path;
        private readonly bool _recursive;

        /// <summary>
        /// The listing of a folder (and its subfolders when recursive), read from the folder's file system each
        /// time it is enumerated; enumeration gives the folders as folder paths, then the files as file paths.
        /// </summary>
        public DirectoryListing(string path, bool recursive)
            : this()
        {
            _path = path;
            _recursive = recursive;
        }

        public IEnumerator<IFullPath> GetEnumerator()
        {
            if (_path != null)
            {
                var fileSystem = FileSystemSelector.Instance.SelectFileSystem(_path);
                Folders = fileSystem.GetDirectories(_path, _recursive).ToList();
                Files = fileSystem.GetFiles(_path, _recursive).ToList();
            }

            return Folders.Select(folder => (IFullPath)new FolderPath(folder))
                          .Concat(Files.Select(file => (IFullPath)new FilePath(file)))
                          .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
