/*
 * Declares an empty struct whose sequential layout is fixed at 172 bytes.
 */
using System.Runtime.InteropServices;

namespace CalneVio.DevicePayload
{
	[StructLayout(LayoutKind.Sequential, Size = 172)]
	internal struct AddressField
	{
	}
}
