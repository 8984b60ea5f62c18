using System;


using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// A simple LaunchResult implementation.
	/// </summary>
	internal partial class LaunchResult: ILaunchResult
	{
		/// <summary>
		/// The result code indicating the device handshake status between AppLoader and the target OS version.
		/// </summary>
		protected LaunchResultCode	m_ResultCode;


		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="verCheckResult">The application launch result code returned from the loader dll.</param>
		public LaunchResult(Int32 verCheckResult)
		{
			// Maps the integer version-check code from the loader dll onto LaunchResultCode. Codes
			// 5 to 8 and any unlisted value, including negatives, all become
			// LOADER_VERSION_NEEDS_UPGRADE, so callers cannot tell them apart.
			switch ( verCheckResult )
			{
				case 0:	// VERSION_MISMATCH
					m_ResultCode = LaunchResultCode.VERSION_MISMATCH;
					break;
				case 1:	// LOADER_VERSION_NEEDS_UPGRADE
					m_ResultCode = LaunchResultCode.LOADER_VERSION_NEEDS_UPGRADE;
					break;
				case 2:	// TOO_NEW
					m_ResultCode = LaunchResultCode.TOO_NEW;
					break;
				case 3:	// APPLOADER_VERSION_NEEDS_UPGRADE
					m_ResultCode = LaunchResultCode.APPLOADER_VERSION_NEEDS_UPGRADE;
					break;
				case 4:	// UNCOMPATIBLE_VERSIONS
					m_ResultCode = LaunchResultCode.UNCOMPATIBLE_VERSIONS;
					break;
				case 10: // APPLICATION_FAILED_TO_LOAD_MANIFEST
					m_ResultCode = LaunchResultCode.APPLICATION_FAILED_TO_CONNECT;
					break;
				// Labels match by value and every case ends in break, so listing 9 after 10
				// changes nothing.
				case 9:	// UNABLE_TO_OVERWRITE_NO_PERMISSION
					m_ResultCode = LaunchResultCode.UNABLE_TO_OVERWRITE_NO_PERMISSION;
					break;
				case 11: // APPLICATION_TOO_OLD_NEED_UPGRADE
					m_ResultCode = LaunchResultCode.APPLICATION_TOO_OLD_NEED_UPGRADE;
					break;
				case 12: // APPLICATION_EXPIRED
					m_ResultCode = LaunchResultCode.APPLICATION_EXPIRED;
					break;
				case 13: // INVALID_UNSUPPORTED_CONFIG_FILE_IMAGE
					m_ResultCode = LaunchResultCode.INVALID_UNSUPPORTED_CONFIG_FILE_IMAGE;
					break;
				case 5:	// APPLICATION_NOT_RUNNING_IN_PERSISTENCE
				case 6:	// APPLICATION_FAILED_TO_CONNECT
				case 7:	// APPLICATION_CRASHED
				case 8:	// APPLICATION_NOT_RUNNING_IN_RESIDENT_C
				default:
					m_ResultCode = LaunchResultCode.LOADER_VERSION_NEEDS_UPGRADE;
					break;
			}
		}


		#region ILaunchResult Members
		public LaunchResultCode ResultCode
		{
			get { return m_ResultCode; }
		}
		#endregion
	}
}
