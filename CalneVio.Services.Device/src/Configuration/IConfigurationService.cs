/*
 * Device configuration contract exposing the device clock as a read-write DateTime.
 */
using System;

namespace CalneVio.Services.Device.Configuration
{
	public interface IConfigurationService
    {
		DateTime DeviceTime { get; set; }
    }
}
