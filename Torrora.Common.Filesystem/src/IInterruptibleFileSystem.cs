/*
 * A file system that can become unavailable, raising an event with details and exposing whether it
 * is currently available.
 */
namespace Torrora.Common.Filesystem
{
	public delegate void FileSystemInterrputEvent(IInterruptibleFileSystem sender, InterruptibleFileSystemEventData e);

	public interface IInterruptibleFileSystem : IFileSystem
	{
		event FileSystemInterrputEvent FileSystemInterrputEvent;

		bool FileSystemAvailable { get; }
	}
}
