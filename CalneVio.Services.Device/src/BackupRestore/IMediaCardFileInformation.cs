using System;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Provides access to the meta-information of a file stored on a device.
	/// </summary>
	public interface IMediaCardFileInformation
	{
		/// <summary>
		/// Gets the modified date of the file on the device
		/// </summary>
		DateTime ModifedDate { get; }

		/// <summary>
		/// Gets the size in bytes of the file on the device
		/// </summary>
		Int64 Size { get; }

		/// <summary>
		/// Gets the filename of the file on the device 
		/// </summary>
		String Filename { get; }

		/// <summary>
		/// Gets the path of the file on the device
		/// </summary>
		String Path { get; }
	}
}
