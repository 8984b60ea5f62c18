namespace Torrora.Common.Filesystem
{
	/// <summary>
	/// Null describes a path that is missing.
	/// </summary>
	public enum PathType
	{
		FixedPath = 0,
		VirtualPath = 1,
		NetworkPath = 2,
		Device = 3,
		Null = 4,
		// Name the DFTP file system (CalneVio.Services.FileSystem) uses.
		Win32 = FixedPath,
		// Names the media hub (Torrora.Media) uses: a network share path, and the paths of an e-reader
		// whose items may stay in its cloud.
		RemoteAbsolutePath = NetworkPath,
		Share = NetworkPath,
		Kindle = 5,
		// Name the media device part (Torrora.Media.Device) uses: a path that is itself the device's encrypted form.
		Secure = 6,
		// Name the Documents feature (CalneVio.Documents) uses: a path on the device.
		TorroraGallaViaPath = Device,
		// Names the media sync engine (Torrora.Media.Sync) uses: a network share and a local disk path; a device reached by
		// PTP or over ActiveSync, which this program's device transport does not use.
		Network = NetworkPath, HostFileSystem = FixedPath, PTP = 7, OverActiveSync = 8,
		// Names the media sources (Torrora.Media.Source) use: a web address (a library item that is not a file).
		Web = 9, Internet = Web,
		// Name the media feature module (CalneVio.Media) uses: a network share path.
		UncPath = NetworkPath
	}
}
