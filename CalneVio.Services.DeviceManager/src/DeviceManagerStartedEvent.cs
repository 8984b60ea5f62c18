using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Services.DeviceManager
{
	/// <summary>
	/// Event indicating that Device Manager has been started and ready to scan monitoring devices
	/// </summary>
	public class DeviceManagerStartedEvent : CompositePresentationEvent<bool>
	{
		/// <summary>
		/// Zero-argument constructor
		/// </summary>
		public DeviceManagerStartedEvent()
		{
		}
	}
}
