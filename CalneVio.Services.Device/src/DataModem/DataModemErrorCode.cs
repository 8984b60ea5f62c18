/*
 * Data modem error codes: implicit members count up from zero, so Error is 15,
 * ControllerNotRunning is 16 and Canceled is 17.
 */
namespace CalneVio.Services.Device.DataModem 
{
	/// <summary>
	/// Lists device service errors.
	/// </summary>
	public enum DataModemErrorCode
	{
		None,
		InitializationFailed,
		ModemNotAvailable,
		ConnectionAlreadyEstablished,
		ModemNotFound,
		DeviceRadioOff,
		InvalidDevice,
		GlobalRoamingRefused,
		ModemDisconnected,
		AdministratorAccessRequired,
		UnableToSetApn,
		ProfileUpdateFailed,
		InvalidState,
		ConfigurationError,
		ConnectionError,
		Error,
		// Names the callers use.
		ControllerNotRunning,
		Canceled,
		/// <summary>
		/// Aliases reuse existing values, so NoError equals None (0) and Unknown equals Error (15).
		/// </summary>
		NoError = None,
		Unknown = Error,
		InvalidOperation = InvalidState,
		NoDataModemServiceAvailable = ModemNotAvailable,
		ConnectionStillEstablished = ConnectionAlreadyEstablished,
		ConnectionManagerNotInitialized = InitializationFailed
	}
}
