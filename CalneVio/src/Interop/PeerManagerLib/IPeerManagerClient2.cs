/*
 * Extends the client callback and redeclares HandlePeerManagerUpdate with new so it keeps dispatch
 * ID 1.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[ComImport]
	[TypeIdentifier]
	[Guid("B2E7C695-77D5-44A9-8833-A87DF2E6BE03")]
	public interface IPeerManagerClient2 : IPeerManagerClient
	{
		[DispId(1)]
		new void HandlePeerManagerUpdate(PeerManagerEvent evt);

		/// <summary>
		/// Gives back a window handle through an out int, not a return value.
		/// </summary>
		[DispId(2)]
		void HandleHwndRequest([Out] out int hwnd);
	}
}
