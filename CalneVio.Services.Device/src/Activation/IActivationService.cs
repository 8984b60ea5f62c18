/*
 * Activation contract: reads the device's capabilities and service books, and pushes raw service
 * book or IT policy bytes onto the device.
 */
using CalneVio.Services.Common;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Services.Device.Activation
{
	/// <summary>
	/// Activation-Related functionality
	/// </summary>
	public interface IActivationService
    {
		IDeviceCapabilities GetDeviceCapabilities();
		IDeviceServiceBooks GetServiceBooks();
		void InjectServiceBook(byte[] serviceData);
		void InjectITPolicy(byte[] policyData);
    }
}
