using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
	/// <summary>
	/// Event with device transition data
	/// </summary>
	public class DeviceTransitionEvent : CompositePresentationEvent<IDeviceTransitionEventData>
	{
		/// <summary>
		/// Zero-argument constructor
		/// </summary>
		public DeviceTransitionEvent()
		{
		}
	}
}
