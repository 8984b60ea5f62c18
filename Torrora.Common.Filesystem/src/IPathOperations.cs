using System.Collections.Generic;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Exposes a few base path manipulations that could be useful to deal with different kinds
	///     of paths.
	/// </summary>
	internal interface IPathOperations
	{
		/// <summary>
		///     Path separater character preferred by the current implementation.
		/// </summary>
		char DirectorySeperatorChar { get; }

		/// <summary>
		/// Wildcard that matches every entry.
		/// </summary>
		string MatchAllPattern { get; }

		PathValidationResult ValidatePath(string path);

		/// <summary>
		/// A rooted path starts at a drive or share instead of being relative.
		/// </summary>
		bool IsPathRooted(string path);

		string GetRootPath(string path);

		string GetParentDirectory(string path);

		/// <summary>
		/// Gives fullPath relative to basePath.
		/// </summary>
		string GetRelativePath(string basePath, string fullPath);

		string GetCombinedPath(string basePath, string relativePath);

		string GetFileName(string filePath);

		string GetFileName(string fileName, string extension);

		/// <summary>
		/// Splits a path into its file name and extension.
		/// </summary>
		void ParseFileName(string filePath, out string fileName, out string fileExtension);

		string GetFileExtension(string filePath);

		string GetFileNameWithoutExtension(string filePath);

		bool IsPathMatchesPatterns(string path, IEnumerable<string> patterns);

		string GetExtensionMatchPattern(string extension);


		string NormalizePathComponent(string pathComponent);


		IEnumerable<string> GetWildcardExtensions(IEnumerable<string> extensions);

		/// <summary>
		/// Characters that may not appear in a path on this file system.
		/// </summary>
		IEnumerable<char> GetInvalidPathCharacters();
	}
}
