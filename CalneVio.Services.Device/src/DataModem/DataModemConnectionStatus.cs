namespace CalneVio.Services.Device.DataModem
{
	/// <summary>
	/// Indication of the communication channel used to connect the desktop with the device
	/// </summary>
	public enum DataModemConnectionStatus
	{
		/// <summary>
		/// Members run from opening the port to a full connection. ConnectionFailed and
		/// Disconnected are the end states.
		/// </summary>
		OpeningPort,
		PortOpened,
		ConnectingToDevice,
		ConnectedToDevice,
		ConnectionFailed,
		Authenticating,
		Authenticated,
		Connected,
		Disconnected,
		// Names the callers use.
		OpenPort = OpeningPort,
		ConnectDevice = ConnectingToDevice,
		DeviceConnected = ConnectedToDevice,
		Failed = ConnectionFailed,
		Success = Connected
	}
}
