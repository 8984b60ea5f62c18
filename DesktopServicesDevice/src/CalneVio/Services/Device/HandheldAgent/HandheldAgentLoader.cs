/*
 * Loader for radio and perimeter information that holds the DeviceInternal given at construction
 * and passes the validator to the shared base class; both load methods are virtual, so a subclass
 * can replace them.
 */
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.Services.Device.HandheldAgent
{
	internal partial class HandheldAgentLoader : InternalDeviceServiceValidator, IHandheldAgentLoader
	{
		private DeviceInternal m_device;

		internal HandheldAgentLoader(IDeviceServiceValidator serviceValidator, DeviceInternal device)
			: base(serviceValidator)
		{
			m_device = device;
		}

		public virtual IDeviceRadio LoadDeviceRadioInformation()
		{
			IDeviceRadio deviceRadio = null;
			return deviceRadio;
		}

		public virtual IDevicePerimeters LoadDevicePerimeters()
		{
			IDevicePerimeters devicePerimeters = null;
			return devicePerimeters;
		}
	}
}
