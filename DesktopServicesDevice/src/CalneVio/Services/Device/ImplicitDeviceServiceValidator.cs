using System;
using CalneVio.Services.Device.Interfaces;


namespace CalneVio.Services.Device
{
	/// <summary>
	/// The ImplicitDeviceServiceValidator is an implementation of the 
	/// <see cref="IDeviceServiceValidator"/> interface, providing
	/// a mechanism to validate an instance of an implicit device 
	/// service.
	/// </summary>
	internal class ImplicitDeviceServiceValidator : IDeviceServiceValidator
	{
		#region IDeviceServiceValidator implementation

		/// <summary>
		/// Gets a value indicating whether this instance is a valid device
		/// service.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, 
		/// <c>false</c>.</value>
		public virtual bool IsValid
		{
			// Always true, so a component guarded by this validator is never refused access,
			// whatever the state of the device.
			get { return true; }
		}


		/// <summary>
		/// Occurs when the service is invalidated by the disconnect of the device.
		/// </summary>
		public virtual event EventHandler ServiceInvalidatedEvent;

		#endregion
	}
}
