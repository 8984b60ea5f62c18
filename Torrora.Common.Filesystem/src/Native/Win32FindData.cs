using System.IO;
using System.Runtime.InteropServices;

namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Contains detailed information about a found file or directory
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct Win32FindData
	{
		/// <summary>
		///     Attributes of a file or directory found
		/// </summary>
		public FileAttributes dwFileAttributes;

		/// <summary>
		///     Time the file or directory was created found
		/// </summary>
		public Filetime ftCreationTime;

		/// <summary>
		///     Time the file or directory was last access found
		/// </summary>
		public Filetime ftLastAccessTime;

		/// <summary>
		///     Time the file or directory was written found
		/// </summary>
		public Filetime ftLastWriteTime;

		/// <summary>
		///     The high bytes of the file size found
		/// </summary>
		public uint nFileSizeHigh;

		/// <summary>
		///     The low bytes of the file size found
		/// </summary>
		public uint nFileSizeLow;

		/// <summary>
		///     Reserved
		/// </summary>
		public uint dwReserved0;

		/// <summary>
		///     Reserved
		/// </summary>
		public uint dwReserved1;

		/// <summary>
		///     The file or directory path found
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string cFileName;

		/// <summary>
		///     The file or directory alternate path found
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
		public string cAlternate;
	}
}
