using Microsoft.WindowsAPICodePack.Shell;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Helper class for dealing with Windows Library objects
	/// </summary>
	public static class WindowsLibraries
	{
		#region Properties

		/// <summary>
		/// ShellLibrary only exists on Windows 7 and later, so callers should check this before
		/// reading the library properties below.
		/// </summary>
		public static bool IsPlatformSupported
		{
			get { return ShellLibrary.IsPlatformSupported; }
		}

		/// <summary>
		/// The as-cast yields null rather than throwing when the known folder is not a ShellFolder.
		/// </summary>
		public static ShellFolder MusicLibrary
		{
			get { return KnownFolders.MusicLibrary as ShellFolder; }
		}

		public static ShellFolder PictureLibrary
		{
			get { return KnownFolders.PicturesLibrary as ShellFolder; }
		}

		public static ShellFolder VideoLibrary
		{
			get { return KnownFolders.VideosLibrary as ShellFolder; }
		}

		public static ShellFolder DocumentsLibrary
		{
			get { return KnownFolders.DocumentsLibrary as ShellFolder; }
		}

		#endregion

		#region Methods

		/// <summary>
		///     Determines whether the shell folder is a virtual folder, for example
		///     the Windows Explorer's top-level folder, "Desktop" is a virtual folder that
		///     corresponds to the virtual Desktop.  A typical file system path on Windows will
		///     not correspond to a virtual folder.
		/// </summary>
		/// <param name="folder">
		///     Start is a ShellFolder that you'd like to test
		///     for whether it's a virtual folder or actually corresponds to a file system path
		/// </param>
		/// <returns>
		///     True if the folder is NOT On disk, IE: if it's a virtual folder, false otherwise
		/// </returns>
		public static bool IsFolderVirtual(ShellFolder folder)
		{
			// Throws for a null folder instead of returning a result, so null is never treated as
			// virtual or on-disk.
			Validate.ParamNotNull(folder, "folder");

			// Only ShellFileSystemFolder maps to a real path, so any other ShellFolder subtype
			// counts as virtual.
			return !(folder is ShellFileSystemFolder);
		}

		public static IFolderPath GetFolderPath(this ShellFolder folder)
		{
			Validate.ParamNotNull(folder, "folder");
			// A virtual folder's ParsingName is not a file system path, so building a FolderPath
			// from it is refused with InvalidOperationException.
			Validate.AssertIsTrue<System.InvalidOperationException>(!IsFolderVirtual(folder));

			return new FolderPath(folder.ParsingName);
		}

		#endregion
	}
}
