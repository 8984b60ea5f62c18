/*
 * Defines events that are exchanged between logically disconnected parts of the application locally.
 */

using System;

namespace CalneVio.Common.Events
{
	// Events for the Gears button
	public class GearsButtonEventArgs
	{
		public bool IsChecked { get; set; }

		public GearsButtonEventArgs(bool isChecked)
		{
			IsChecked = isChecked;
		}
	}

	// Event args used for Device Software. This holds additional information for the software loading specialized editor.
	public class SoftwareLoadingEventArgs
	{
		public Boolean IsUpdateAvailable { get; set; }
		/// <summary>
		/// The device PIN is carried as an unsigned 32-bit value.
		/// </summary>
		public UInt32 DevicePin { get; set; }

		public SoftwareLoadingEventArgs(Boolean isUpdateAvailable, UInt32 devicePin)
		{
			IsUpdateAvailable        = isUpdateAvailable;
			this.DevicePin = devicePin;
		}
	}
}
