using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
	/// <summary>
	/// Event indicating that device has been disconnected
	/// </summary>
	public class DeviceDisconnectedEvent : CompositePresentationEvent<IDevice>
	{
		/// <summary>
		/// Zero-argument constructor
		/// </summary>
		public DeviceDisconnectedEvent()
		{
		}
	}
}
