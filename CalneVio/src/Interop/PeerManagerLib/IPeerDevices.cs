/*
 * A COM device list: Count gives its size, and Item returns one entry by unsigned index, marshaled
 * as a COM interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[ComImport]
	[TypeIdentifier]
	[Guid("F664C09C-5379-408F-A948-C1E1859A10A4")]
	public interface IPeerDevices
	{
		uint Count
		{
			[DispId(1)]
			get;
		}

		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(2)]
		IPeerDevice Item([In] uint index);
	}
}
