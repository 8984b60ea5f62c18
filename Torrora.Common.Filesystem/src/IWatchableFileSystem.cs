/*
 * Creates a FileSystemWatcher on a folder, filtered by pattern, optionally covering subfolders.
 */
using System.IO;

namespace Torrora.Common.Filesystem
{
	public interface IWatchableFileSystem
	{
		FileSystemWatcher WatchFolder(string folderPath, bool includeSubfolders, string pattern);
	}
}
