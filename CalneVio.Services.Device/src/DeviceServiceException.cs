/*
 * Base exception for device service failures, carrying only a message.
 */
using System;

namespace CalneVio.Services.Device
{
	using System;

	public class DeviceServiceException : ApplicationException
    {
        public DeviceServiceException(string err) : base(err)
        {
        }
    }
}
