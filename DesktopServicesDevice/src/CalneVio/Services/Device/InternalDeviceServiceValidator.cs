using System;
using CalneVio.Services.Device.Interfaces;


namespace CalneVio.Services.Device
{
	/// <summary>
	/// The Device Service Validator wraps an implementation of the 
	/// <see cref="IDeviceServiceValidator"/> interface, providing
	/// an internal wrapper to validate an instance of a device service.
	/// </summary>
	internal class InternalDeviceServiceValidator
	{
		/// <summary>
		/// The implementation of the device service validator
		/// that is used to validate the service before providing access.
		/// </summary>
		protected IDeviceServiceValidator m_validator;


		/// <summary>
		/// Initializes a new instance of the <see cref="InternalDeviceServiceValidator"/> 
		/// class using the passed device validator instance.
		/// </summary>
		/// <param name="validator">The device validator instance.</param>
		public InternalDeviceServiceValidator(IDeviceServiceValidator validator)
		{
			// No null check is made here; a null validator only fails later, when ValidateService
			// reads IsValid.
			m_validator = validator;
		}


		/// <summary>
		/// Validates the service availability.
		/// </summary>
		public void ValidateService()
		{
			// IsValid is read again on every call, so access is refused from the first call after
			// the validator reports false.
			if (!m_validator.IsValid)
			{
				throw new InvalidOperationException
					("The module no longer has access to the device");
			}
		}
	}
}
