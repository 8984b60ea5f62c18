/*
 * A COM interface that extends IPeerManager with one call to set or clear a device's blacklist
 * flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[ComImport]
	[TypeIdentifier]
	[Guid("A22CBBB0-EFC5-45D9-8B08-4A0545DAD114")]
	public interface IPeerManager2 : IPeerManager
	{
		[DispId(19)]
		void BlacklistDevice([MarshalAs(UnmanagedType.BStr), In] string deviceid, [In] bool blacklist);
	}
}
