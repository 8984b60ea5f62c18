using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
	/// <summary>
	/// Event indicating that device is "permanently inoperative" and requires update
	/// </summary>
	public class DeviceInoperativeUpdateEvent : CompositePresentationEvent<IDevice>
	{
		/// <summary>
		/// Zero-argument constructor
		/// </summary>
		public DeviceInoperativeUpdateEvent()
		{
		}
	}
}
