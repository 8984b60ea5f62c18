using System;
using Torrora.Common.Utilities;
using Microsoft.Win32;

namespace CalneVio.Services.DeviceManager
{
	/// <summary>
	/// Registry management for device manager activity
	/// </summary>
	public class RegistryManager : Torrora.Common.Utilities.RegistryManager
	{
		// Registry Keys (Groups and SubGroups)

		internal const string RegkeySupportedDevices = @"Software\ZalroLia\GallaVia Desktop\Device Characteristics";

		// Registry Values

		internal const string RegvalSupportedDevicesXmlUrl = "Url";
		internal const string RegvalSupportedDevicesXmlInternalUrl = "InternalUrl";

		/// <summary>
		/// This method provides URL that can be used to download update for the supported devices registration file.
		/// </summary>
		/// <returns>the URL of the location</returns>
		public static string GetSupportedDevicesXmlUrl()
		{
			// try internal URL
			string url = (string)GetRegKey (RegkeySupportedDevices, RegvalSupportedDevicesXmlInternalUrl, Registry.LocalMachine);
			// An empty internal value is treated the same as a missing one, so it falls through to
			// the external URL.
			if (!String.IsNullOrEmpty (url))
				return url;

			// try external URL
			url = (string)GetRegKey (RegkeySupportedDevices, RegvalSupportedDevicesXmlUrl, Registry.LocalMachine);
			// The external value is returned with no emptiness check, so callers must handle a
			// null or empty result.
			return url;
		}
	}
}
