using System.IO;

namespace Torrora.Common.Filesystem
{
	public interface IFullPath
	{
		/// <summary>
		/// Original path argument that was passed in, no processing is performed on this path before storing. Can be a null reference.
		/// </summary>
		string OriginalPath { get; }

		/// <summary>
		/// Real path on the volume or the path that would respond to Windows file system requests (file system extents).
		/// Can be a null reference.
		/// </summary>
		string NativePath { get; }

		/// <summary>
		/// Folder path of the parent directory containing this file or the parent of this folder (i.e. one level up).
		/// Will be a null reference if this is a root folder/file.
		/// </summary>
		IFolderPath Parent { get; }

		/// <summary>
		/// A <see cref="IFileVolume" /> instance representing root location of this path.
		/// </summary>
		IFileVolume Volume { get; }

		/// <summary>
		/// IsFileExists and IsFolderExists test for a particular kind of entry; Exists accepts
		/// either.
		/// </summary>
		bool IsFileExists { get; }

		bool IsFolderExists { get; }

		/// <summary>
		/// A root path has a null Parent.
		/// </summary>
		bool IsRoot { get; }

		/// <summary>
		///     <see cref="PathType" /> object representing the type of path.
		/// </summary>
		PathType PathType { get; }

		/// <summary>
		///     Gets the relative path between Address set to the root drive.
		/// </summary>
		/// <value>
		///     The relative path.
		/// </value>
		string PathRelativeToRoot { get; }

		bool Exists { get; }

		/// <summary>
		///     Gets the <see cref="IFileSystemInfo" /> interface that provides file system information, such as date/time, attributes, size, etc.
		/// </summary>
		IFileSystemInfo FileSystemInfo { get; }

		/// <summary>
		///     Gets the root path <see cref="IFolderPath" /> relative to which the path is located.
		/// </summary>
		IFolderPath RootFolderPath { get; }

		/// <summary>
		/// Attributes are read from the file system when called, not from a stored copy.
		/// </summary>
		FileAttributes GetPathAttributes();

		/// <summary>
		/// Each listed attribute is added to those already set; RemovePathAttributes clears only
		/// those listed.
		/// </summary>
		void AddPathAttributes(params FileAttributes[] attributes); 
		void RemovePathAttributes(params FileAttributes[] attributes);

		/// <summary>
		/// Tells whether the path is valid, too long, or in an unsupported form.
		/// </summary>
		PathValidationResult ValidatePath();

		/// <summary>
		/// Makes one path part usable for this file system before it is combined into a path.
		/// </summary>
		string NormalizePathComponent(string pathComponent);
	}
}
