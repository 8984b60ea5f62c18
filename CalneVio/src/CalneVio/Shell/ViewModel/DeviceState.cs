/*
 * Bit flags for device state, so states combine with bitwise OR; Normal (0) means no flag is set.
 */
using System;

namespace CalneVio.Shell.ViewModel
{
	[Flags]
	public enum DeviceState
	{
		Normal = 0,
		Connecting = 1,
		NoConnection = 2,
		NotSupported = 4,
		Working = 8,
		Alert = 16,
		PasswordRequired = 32
	}
}
