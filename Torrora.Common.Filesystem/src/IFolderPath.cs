using System;
using System.Collections.Generic;
using System.IO;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// A folder path; children and combined paths come back typed as file or folder paths.
	/// </summary>
	public interface IFolderPath : IFullPath
	{
		string FolderName { get; }
		/// <summary>
		/// True when the folder holds no entries.
		/// </summary>
		bool IsEmpty { get; }

		/// <summary>
		/// Creates the folder if it is missing and applies the given attributes.
		/// </summary>
		void EnsureExists(params FileAttributes[] fileAttributes);

		/// <summary>
		/// Returns an instance of a folder path object that has been combined with one or more paths.
		/// </summary>
		/// <typeparam name="T">Type of a <see cref="IFullPath" /> object to return.</typeparam>
		/// <param name="relativePaths">One or more paths relative to this object.</param>
		T Combine<T>(params string[] relativePaths) where T : class, IFullPath;

		/// <summary>
		/// Appends a file name to this folder and returns it typed as T.
		/// </summary>
		T CombineWithFileName<T>(string pathToAppend) where T : class, IFullPath;

		/// <summary>
		/// A child is returned only when it passes every predicate; recursiveLookup includes deeper
		/// levels.
		/// </summary>
		IEnumerable<T> GetChildren<T>(bool recursiveLookup, params Predicate<T>[] predicates) where T : class, IFullPath;
		IFilePath ChildFileWithExtension(string filePath, string extension);

		string GetRelativePath(IFullPath childFileOrFolder);

		void Delete(FolderDeleteOptions options);

		bool TryDelete(FolderDeleteOptions options);

		/// <summary>
		/// Removes the folder's contents but leaves the folder itself.
		/// </summary>
		void DeleteChildren(FolderDeleteOptions options);

		bool TryDeleteChildren(FolderDeleteOptions options);

		bool TryMove(IFolderPath destinationPath);

		void Move(IFolderPath destinationPath);

		/// <summary>
		/// Checks whether this folder can be written to.
		/// </summary>
		bool HasWriteAccess(); 
	}
}
