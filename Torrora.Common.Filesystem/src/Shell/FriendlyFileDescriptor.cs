using System;
using Torrora.Common.Utilities.Native.FileSystem;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     The shell FILEDESCRIPTOR of a virtual file with its size and write time as .NET values.
	/// </summary>
	public class FriendlyFileDescriptor
	{
		public FriendlyFileDescriptor(FileDescriptor fileDescriptor)
		{
			FileName = fileDescriptor.FileName;
			FileAttributes = fileDescriptor.FileAttributes;
			FileSize = (long)fileDescriptor.FileSizeHigh << 32 | fileDescriptor.FileSizeLow;
			var writeTime = (long)fileDescriptor.LastWriteTime.dwHighDateTime << 32 | (uint)fileDescriptor.LastWriteTime.dwLowDateTime;
			LastWriteTime = DateTime.FromFileTime(writeTime);
		}

		public string FileName { get; private set; }

		public uint FileAttributes { get; private set; }

		public long FileSize { get; private set; }

		/// <summary>Local time.</summary>
		public DateTime LastWriteTime { get; private set; }
	}
}
