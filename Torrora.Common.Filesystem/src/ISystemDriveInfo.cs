/*
 * Drive details with the same property names that System.IO.DriveInfo exposes, including a
 * settable volume label, plus a check for whether a given size fits.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Torrora.Common.Filesystem
{
	public interface ISystemDriveInfo
	{
		long AvailableFreeSpace { get; }
		string DriveFormat { get; }
		DriveType DriveType { get; }
		string Name { get; }
		DirectoryInfo RootDirectory { get; }
		long TotalFreeSpace { get; }
		long TotalSize { get; }
		String VolumeLabel { get; set; }

		string ToString();

		bool IsSpaceAvailable(long sourceSize);
	}
}
