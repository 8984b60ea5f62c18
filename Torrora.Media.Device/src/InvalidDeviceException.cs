/*
 * An InvalidOperationException subtype that carries only a message.
 */
namespace Torrora.Media.Device
{
	using System;

	public class InvalidDeviceException : InvalidOperationException
	{
		public InvalidDeviceException(string message)
			: base(message)
		{
		}
	}
}
