namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Represents an implementation of <see cref="IFileSystem" /> that creates other file systems. 
	///     There can be only one <see cref="IFileSystem" /> per <see cref="IFilePath" />.
	/// </summary>
	internal interface IFileSystemFactory
	{
		/// <summary>
		/// Attempts to create a file system out of a path descriptor.
		/// </summary>
		/// <param name="pathDescriptor">Path to use for file system creation.</param>
		/// <param name="fileSystem">The result of the attempt to use the supplied path to create a file system.</param>
		bool TryCreateFileSystem(string pathDescriptor, out IFileSystem fileSystem);
	}
}
