using CalneVio.Services.Common;

namespace CalneVio.Services.Device
{
	/// <summary>
	/// Consumers read DeviceLogsProgress to report progress of a device log download.
	/// </summary>
	public interface IDeviceDownloadLogsEventHandler
	{
		/// <summary>
		/// Sets a handler to monitor the progress of device logs download.
		/// </summary>
		HandleProgressDelegate DeviceLogsProgress { get; }
	}
}
