using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Gives the file system for Win32 paths: a file system registered for a path prefix (e.g. a PlaybookFileSystem
	///     for "\\playbook_share"), else the one shared Win32FileSystem. Paths that start with three backslashes are
	///     device paths of other file systems and are declined.
	/// </summary>
	public class Win32FileSystemFactory : IFileSystemFactory
	{
		private static readonly Win32FileSystemFactory _instance = new Win32FileSystemFactory();
		private readonly Win32FileSystem _win32FileSystem = new Win32FileSystem();
		private readonly Dictionary<string, IFileSystem> _fileSystems = new Dictionary<string, IFileSystem>(StringComparer.OrdinalIgnoreCase);
		private readonly object _fileSystemsLock = new object();

		protected Win32FileSystemFactory()
		{
		}

		public static Win32FileSystemFactory Instance
		{
			get { return _instance; }
		}

		public bool TryCreateFileSystem(string pathDescriptor, out IFileSystem fileSystem)
		{
			fileSystem = null;
			if (string.IsNullOrEmpty(pathDescriptor) || pathDescriptor.StartsWith(@"\\\", StringComparison.Ordinal))
			{
				return false;
			}

			lock (_fileSystemsLock)
			{
				foreach (var registered in _fileSystems)
				{
					if (pathDescriptor.StartsWith(registered.Key, StringComparison.OrdinalIgnoreCase))
					{
						fileSystem = registered.Value;
						return true;
					}
				}
			}

			fileSystem = _win32FileSystem;
			return true;
		}

		/// <summary>
		///     Paths that start with the given path are served by the given file system; registering a path again replaces it.
		/// </summary>
		public void Register(IFileSystem fileSystem, string path)
		{
			Validate.ParamNotNull(fileSystem, "fileSystem");
			Validate.ParamNotNullOrEmpty(path, "path");

			lock (_fileSystemsLock)
			{
				_fileSystems[path] = fileSystem;
			}
		}
	}
}
