/*
 * A COM interface with one method that takes a configuration XML string marshaled as a BSTR.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[ComImport]
	[Guid("07AA69DF-C0A2-46F7-A460-C331C9C9C345")]
	[TypeIdentifier]
	public interface IWorkstationService
	{
		[DispId(2)]
		void ApplyConfiguration([MarshalAs(UnmanagedType.BStr), In] string configXml);
	}
}
