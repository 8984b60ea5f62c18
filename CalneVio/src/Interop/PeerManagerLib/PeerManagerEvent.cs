/*
 * Event codes passed to HandlePeerManagerUpdate, declared as an embedded COM type that matches by
 * its scope GUID and name.
 */
using System.Runtime.InteropServices;

namespace Interop.PeerManagerLib
{
	[TypeIdentifier("8E08E331-F47E-4C4E-9452-6E7E9FDDDF42", "Interop.PeerManagerLib.PeerManagerEvent")]
	public enum PeerManagerEvent
	{
		/// <summary>
		/// Values count up from zero in order, from 0 for HealthCheck to 6 for
		/// PeerDeviceCountExceeded, so reordering them would change the codes.
		/// </summary>
		PeerManagerEvent_HealthCheck,
		PeerManagerEvent_PeerDeviceUpdate,
		PeerManagerEvent_PrincipalUpdate,
		PeerManagerEvent_PrincipalLogout,
		PeerManagerEvent_PrincipalLogout_Timeout,
		PeerManagerEvent_PrincipalLogout_PeerRegistrationDenied,
		PeerManagerEvent_PrincipalLogout_PeerDeviceCountExceeded
	}
}
