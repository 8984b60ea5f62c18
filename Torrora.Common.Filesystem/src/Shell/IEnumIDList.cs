/*
 * Managed view of a COM enumerator of shell item identifier lists; PreserveSig makes every method
 * return its native result code instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Shell
{
	[Guid("000214F2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IEnumIDList
	{
		/// <summary>
		/// Next hands each fetched identifier list out through a ComMemorySafeHandle.
		/// </summary>
		[PreserveSig]
		UInt32 Next(
			UInt32 celt,
			out ComMemorySafeHandle rgelt,
			out IntPtr pceltFetched);

		[PreserveSig]
		UInt32 Skip(UInt32 celt);

		[PreserveSig]
		UInt32 Reset();

		[PreserveSig]
		UInt32 Clone(out IEnumIDList ppenum);
	}
}
