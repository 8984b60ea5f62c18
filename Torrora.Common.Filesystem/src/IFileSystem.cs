using System.Collections.Generic;
using System.IO;
using Torrora.Common.Filesystem.Native;
using Torrora.Common.Utilities.Native.FileSystem;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     This interface represents the basic interactions with the file system.
	/// </summary>
	/// <remarks>
	///     You should be able to use this interface for base operations on the local file system, a share on a network, 
	///     a USB drive, or anything else that the OS understands as a mapped drive.
	/// </remarks>
	public interface IFileSystem : System.IDisposable
	{
		/// <summary>
		///     Returns a match all pattern for the implementation of the file system.
		/// </summary>
		string MatchAllPattern { get; }

		/// <summary>
		///     Returns true and the full path if the passed in string identifies a valid path, false otherwise.  
		/// </summary>
		/// <param name="path">
		///     File/Folder path
		/// </param>
		/// <returns>
		///     Result of operation
		/// </returns>
		/// <remarks>
		///     Path argument passed as is, no normalization attempted.
		/// </remarks>
		bool Exists(string path);

		/// <summary>
		///     Returns the <see cref="PathType" /> of the passed in path.
		/// </summary>
		/// <param name="path">
		///     Path to be examined
		/// </param>
		/// <returns>
		///     Type of the path
		/// </returns>
		PathType GetPathType(string path);
		/// <summary>
		/// Returns the volume that holds the path, used for drive space and drive type queries.
		/// </summary>
		IFileVolume GetPathVolume(string path);
		bool IsFolder(string path);
		bool IsFile(string path);

		/// <summary>
		/// Reports whether the path can be removed, without trying to remove it.
		/// </summary>
		bool IsDeletable(string path);

		/// <summary>
		/// The refresh policy decides whether cached file information may be used or must be read
		/// again.
		/// </summary>
		FileAttributes GetPathAttributes(string path, FileInfoRefreshPolicy refreshPolicy);
		/// <summary>
		/// Each listed attribute is added to the existing ones; the others are kept.
		/// </summary>
		void AddPathAttributes(string path, params FileAttributes[] attributes);
		void RemovePathAttributes(string path, params FileAttributes[] attributes);

		void CreateDirectory(string directoryPath);
		void RemoveFolder(string directoryPath);
		/// <summary>
		/// Try methods report failure through the return value instead of throwing.
		/// </summary>
		bool TryRemoveFolder(string directoryPath);
		void MoveDirectory(string sourceDirectoryPath, string destinationDirectoryPath);

		Stream OpenFile(string path, FileMode mode, FileAccess access);
		/// <summary>
		/// The overload without FileShare leaves the sharing mode to the implementation.
		/// </summary>
		Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare shared);

		bool TryRemoveFile(string filePath);
		/// <summary>
		/// Flags follow the MoveFileFlags semantics; without ReplaceExisting an existing
		/// destination makes the move fail.
		/// </summary>
		bool TryMoveFile(string sourceFilePath, string destinationFilePath, MoveFileFlags flags);
		void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite);

		/// <summary>
		///     Checks if the directory can be written to.
		/// </summary>
		bool DirectoryHasWriteAccess(string directoryPath);

		IEnumerable<string> GetDirectories(string parentDirectory);
		/// <summary>
		/// With recursiveLookup false only direct children are returned.
		/// </summary>
		IEnumerable<string> GetDirectories(string parentDirectory, bool recursiveLookup);

		IEnumerable<string> GetFiles(string parentDirectory);
		IEnumerable<string> GetFiles(string parentDirectory, bool recursiveLookup);

		IFileSystemInfo GetFileSystemInfo(string path);

		/// <summary>
		/// Despite the parameter name, this sets the last write time, in UTC.
		/// </summary>
		bool TrySetLastWriteTimeUtc(string filePath, System.DateTime creationTime);

		FileDescriptor GetFileDescriptor(string path);

		/// <summary>
		/// Returns false instead of throwing when the size cannot be read; size is then not
		/// meaningful.
		/// </summary>
		bool TryGetFileSizeInBytes(string filePath, FileInfoRefreshPolicy policy, out long size);

		bool IsRelative(string path);
		PathValidationResult ValidatePath(string path);
		string GetRootPath(string path);
		string GetParentDirectory(string path);
		string GetRelativePath(string basePath, string fullPath);
		/// <summary>
		/// Returns the part of fullPath that comes before relativePath.
		/// </summary>
		string GetRootPathForRelativePath(string fullPath, string relativePath);
		string GetCombinedPath(string basePath, string relativePath);
		string GetFileName(string filePath);
		/// <summary>
		/// Joins a bare name and an extension into one file name.
		/// </summary>
		string GetFileName(string fileName, string extension);
		void ParseFileName(string filePath, out string fileName, out string fileExtension);
		string GetFileExtension(string filePath);
		bool IsPathMatchesPatterns(string path, IEnumerable<string> patterns);
		/// <summary>
		/// Builds a wildcard pattern matching files with the given extension.
		/// </summary>
		string GetExtensionMatchPattern(string extension);
		string NormalizePathComponent(string pathComponent);
		IEnumerable<string> GetWildcardExtensions(IEnumerable<string> extensions);

		void StartProcess(string originalPath);

		/// <summary>
		/// Turns a caller path into the form the OS file APIs accept.
		/// </summary>
		string GetNativePath(string originalPath);

		/// <summary>
		/// Longest path length this file system accepts.
		/// </summary>
		int MaxPathLimit { get; }

		void MoveFile(string originalPath, string destinationPath, MoveFileFlags moveFileFlags);

		void RemoveFile(string originalPath);

		bool HasInvalidCharacters(string fileName);

		/// <summary>
		/// Lists a folder's contents in a single call instead of separate file and folder
		/// enumerations.
		/// </summary>
		DirectoryListing ListDirectory(string parentDirectory);
	}
}
