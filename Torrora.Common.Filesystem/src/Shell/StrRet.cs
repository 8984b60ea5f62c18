using System;
using System.Runtime.InteropServices;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     Represents a simple string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct StrRet
	{
		/// <summary>
		/// uType tells which member of data is valid.
		/// </summary>
		public uint uType; // One of the STRRET_* values
		public StrRetinternal data;
	}

	/// <summary>
	/// The union is given a fixed size so the whole native union fits; the fields overlap at offset
	/// zero.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 520)]
	public struct StrRetinternal
	{
		[FieldOffset(0)]
		public IntPtr pOleStr; // must be freed by caller of GetDisplayNameOf
		[FieldOffset(0)]
		public IntPtr pStr;
		[FieldOffset(0)]
		public uint uOffset; // Offset into SHITEMID
	}
}
