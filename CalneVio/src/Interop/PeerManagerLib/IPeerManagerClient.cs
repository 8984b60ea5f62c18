/*
 * A COM callback interface whose only method receives a PeerManagerEvent at dispatch ID 1.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[ComImport]
	[Guid("6D162AFA-9835-4DDC-A920-B533DCBCB6D4")]
	[TypeIdentifier]
	public interface IPeerManagerClient
	{
		[DispId(1)]
		void HandlePeerManagerUpdate(PeerManagerEvent evt);
	}
}
