namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Whether file information (attributes, size) may come from the file system's cache.
	/// </summary>
	public enum FileInfoRefreshPolicy
	{
		/// <summary>The file system decides; the Win32 file system reads the file again.</summary>
		Default = 0,
		/// <summary>Use cached information when there is a successful entry.</summary>
		Cached,
		/// <summary>Use cached information unless the last lookup failed.</summary>
		ReloadFailuresOnly,
		/// <summary>Always read the file again.</summary>
		ReloadAlways,
		// Names the DFTP file system (046) uses.
		NoRefresh = Cached,
		AllowCacheRead = ReloadFailuresOnly,
		RefreshOnDemand = ReloadAlways,
	}

	/// <summary>
	///     Whether drive information and drive space may come from the volume's cache.
	/// </summary>
	public enum DriveRefreshPolicy
	{
		Cached = 0,
		Reload,
	}
}
