using System.IO;
using System.Runtime.InteropServices;

namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Contains information about a file or directory, such as file attributes,
	///     last access time, last write time, and file size
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Win32FileAttributeData
	{
		/// <summary>
		///     <see cref="FileAttributes"/> of an object
		/// </summary>
		public FileAttributes dwFileAttributes;

		/// <summary>
		///     File creation time
		/// </summary>
		public Filetime ftCreationTime;

		/// <summary>
		///     File last access time
		/// </summary>
		public Filetime ftLastAccessTime;

		/// <summary>
		///     File last modification time
		/// </summary>
		public Filetime ftLastWriteTime;

		/// <summary>
		///     Size of the file high half
		/// </summary>
		public uint nFileSizeHigh;

		/// <summary>
		///     Size of the file low half
		/// </summary>
		public uint nFileSizeLow;
	}
}
