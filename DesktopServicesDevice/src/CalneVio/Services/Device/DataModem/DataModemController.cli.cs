/*
 * Holds static state shared by every device's modem controller: a native connection-manager
 * pointer, an initialization error code, an initialization event and an update timer.
 */
using System;
using System.Security.Permissions;
using System.Threading;

namespace CalneVio.Services.Device.DataModem
{
	internal partial class DataModemController
	{
		unsafe private static IRIMRasConnectionManager* s_connectionManager;
		private static DataModemErrorCode s_initializeErrorCode;
		private static ManualResetEvent s_eventInitialized;
		private static Timer s_updateTimer;

		unsafe static DataModemController()
		{
			s_connectionManager = null;

			s_eventInitialized = new ManualResetEvent(false);
			// The error code starts at not-initialized, so a failure value exists before any
			// initialization attempt.
			s_initializeErrorCode = DataModemErrorCode.ConnectionManagerNotInitialized;
		}

		unsafe public static IRIMRasConnectionManager* ConnectionManager
		{
			get
			{
				return s_connectionManager;
			}
		}

		unsafe public static Boolean IsValid
		{
			get
			{
				// Stays false until the pointer is set; DeviceModemController checks it before
				// Start, Stop and RequestConnection.
				return (s_connectionManager != null);
			}
		}
	}
}
