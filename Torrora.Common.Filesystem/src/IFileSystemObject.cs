namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Anything that can report the file system it belongs to.
	/// </summary>
	public interface IFileSystemObject
	{
		/// <summary>
		///     Gets the <see cref="Filesystem.IFileSystem" /> interface for this path.
		/// </summary>
		IFileSystem FileSystem { get; }
	}
}
