using System.IO;
using Torrora.Common.Filesystem.Native;

namespace Torrora.Common.Filesystem
{
	public interface IFilePath : IFullPath
	{
		/// <summary>
		/// FileName includes the extension; FileNameWithoutExtension does not.
		/// </summary>
		string FileName { get; }
		string FileNameWithoutExtension { get; }
		string FileExtension { get; }

		/// <summary>
		/// The overload without a policy leaves the caching choice to the implementation.
		/// </summary>
		bool TryGetFileSizeInBytes(out long size);

		bool TryGetFileSizeInBytes(FileInfoRefreshPolicy cacheLookup, out long size);

		/// <summary>
		/// Despite the parameter name, this sets the last write time in UTC.
		/// </summary>
		bool TrySetLastWriteTimeUtc(System.DateTime creationTime);

		void Delete();

		bool TryDelete();

		/// <summary>
		/// Destination is an IFullPath, so it may name either a file or a folder target.
		/// </summary>
		bool TryMove(IFullPath destinationPath);

		void Move(IFullPath destinationPath);

		void Move(IFullPath destinationPath, MoveFileFlags moveFileFlags);

		/// <summary>
		/// Returns false on failure instead of throwing; flags follow MoveFileFlags.
		/// </summary>
		bool TryMove(IFullPath destinationPath, MoveFileFlags flags);

		/// <summary>
		/// The overload without overwrite leaves overwrite behaviour to the implementation.
		/// </summary>
		void CopyTo(IFilePath destination);

		void CopyTo(IFilePath destination, bool overwrite);

		/// <summary>
		/// Opens a Stream on the specified path with read/write access and no sharing.
		/// </summary>
		/// <param name="fileMode">File mode</param>
		/// <param name="fileAccess">Access mode</param>
		Stream OpenFile(FileMode fileMode, FileAccess fileAccess);

		/// <summary>
		/// Opens a Stream on the specified path with read/write access.
		/// </summary>
		/// <param name="fileMode">File mode.</param>
		/// <param name="fileAccess">Access mode.</param>
		/// <param name="fileShare">File sharing operation.</param>
		Stream OpenFile(FileMode fileMode, FileAccess fileAccess, FileShare fileShare);
	}
}
