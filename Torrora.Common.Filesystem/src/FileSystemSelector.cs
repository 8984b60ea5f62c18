/*
 * This process-wide singleton turns a path string into an IFileSystem by asking the registered
 * factories in list order. The first factory that accepts the path wins. The static constructor
 * adds the Win32 factory first, so later registrations only see paths it rejects. One lock guards
 * the list, so Register and SelectFileSystem can run on different threads.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    internal class FileSystemSelector
    {
        private static readonly FileSystemSelector _instance;
        private readonly List<IFileSystemFactory> _fileSystemFactories;
        private readonly object _fileSystemFactoryLock = new object();

        protected FileSystemSelector()
        {
            _fileSystemFactories = new List<IFileSystemFactory>();
        }

        static FileSystemSelector()
        {
            _instance = new FileSystemSelector();
            _instance._fileSystemFactories.Add(Win32FileSystemFactory.Instance);
        }

        public static FileSystemSelector Instance
        {
            get { return _instance; }
        }

        public virtual IFileSystem SelectFileSystem(string path)
        {
            Validate.ParamNotNullOrEmpty(path, "path");

            lock (_fileSystemFactoryLock)
            {
                foreach (var factory in _fileSystemFactories)
                {
                    IFileSystem fileSystem;
                    if (factory.TryCreateFileSystem(path, out fileSystem))
                    {
                        return fileSystem;
                    }
                }
            }

            // This is reached only when no factory accepts the path. FullPath's constructor lets
            // this exception propagate.
            throw new FileSystemNotReadyException(string.Format("{0} is an invalid path", path));
        }

        public void Register(IFileSystemFactory factory)
        {
            lock (_fileSystemFactoryLock)
            {
                _fileSystemFactories.Add(factory);
            }
        }
    }
}
