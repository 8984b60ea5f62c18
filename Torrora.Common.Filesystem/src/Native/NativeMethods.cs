using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Win32 file system calls (kernel32, shlwapi) used by the Win32 file system and file volumes.
	///     The W forms are used, so "\\?\" long paths are accepted.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		///     The attributes that make a path not deletable as it is.
		/// </summary>
		internal const FileAttributes ReadOnlyHiddenAndSystemAttributes = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;

		internal enum Win32ErrorCodes
		{
			ErrorFileNotFound = 2,
			ErrorPathNotFound = 3,
			ErrorAccessDenied = 5,
			ErrorInvalidDrive = 15,
			ErrorSharingViolation = 32,
			ErrorBadNetPath = 53,
			ErrorBadNetName = 67,
			ErrorInvalidName = 123,
			ErrorAlreadyExists = 183,
			ErrorFilenameExcedRange = 206,
			ErrorOperationAborted = 995,
		}

		[Flags]
		internal enum FormatMessageFlags
		{
			FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
			FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000,
			FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000,
		}

		/// <summary>
		///     HRESULT_FROM_WIN32: a Win32 error code as a failure HRESULT of FACILITY_WIN32.
		/// </summary>
		internal static int MakeHRFromErrorCode(int errorCode)
		{
			return unchecked((int)0x80070000 | (errorCode & 0xFFFF));
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern FileAttributes GetFileAttributes(string lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetFileAttributesEx(string lpFileName, GetFileexInfoLevels fInfoLevelId, out Win32FileAttributeData lpFileInformation);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool SetFileAttributes(string lpFileName, uint dwFileAttributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool RemoveDirectory(string lpPathName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
		                                                 uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool DeleteFile(string lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool CopyFile(string lpExistingFileName, string lpNewFileName, [MarshalAs(UnmanagedType.Bool)] bool bFailIfExists);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern SafeFindHandle FindFirstFile(string lpFileName, out Win32FindData lpFindFileData);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindNextFile(SafeFindHandle hFindFile, out Win32FindData lpFindFileData);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FindClose(IntPtr hFindFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern uint GetFullPathName(string lpFileName, uint nBufferLength, StringBuilder lpBuffer, IntPtr lpFilePart);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr arguments);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool GetDiskFreeSpace(string lpRootPathName, out uint lpSectorsPerCluster, out uint lpBytesPerSector,
		                                             out uint lpNumberOfFreeClusters, out uint lpTotalNumberOfClusters);

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool PathMatchSpec(string pszFile, string pszSpec);
	}

	/// <summary>
	///     A FindFirstFile search handle, closed with FindClose.
	/// </summary>
	internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeFindHandle()
			: base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			return NativeMethods.FindClose(handle);
		}
	}
}
