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
		// Name the DFTP file system (046) uses.
		Win32 = FixedPath
	}
}
