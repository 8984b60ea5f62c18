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
		// Names the media images part (059) uses.
		RefreshCacheOnException = ReloadFailuresOnly,
		QueryFileSystem = ReloadAlways,
		// Names the media hub (054) uses.
		None = Cached,
		Always = ReloadAlways,
		// Name the command runner (055) uses.
		UseExistingInfo = Cached,
		PerformImmediateUpdate = ReloadAlways,
		ReturnCachedOnFailure = ReloadFailuresOnly,
		// Names the media transport (062) uses.
		FromHardware = ReloadAlways,
		ForceRefresh = ReloadAlways,
		// Names the media data access (056) uses.
		ForceRefreshFileInfo = ReloadAlways,
		ForceNotCached = ReloadAlways,
		RefreshIfNeeded = ReloadFailuresOnly,
		// Names the media device part (057) uses.
		AlwaysRefreshInfo = ReloadAlways,
		GetFromFileSystemAndUpdateCachedValue = ReloadAlways,
		// Names the media format part (058) uses.
		WaitForFullFileInfo = ReloadAlways,
		RefreshTwoSeconds = ReloadAlways,
		NeverRefresh = Cached,
		// Names the Documents feature (034) uses.
		Reload = ReloadAlways,
		Lazy = Cached,
		// Names the media sync engine (061) uses.
		DoNotRefresh = Cached, UseCachedIfPresent = ReloadFailuresOnly, UseCacheOrFileSystem = ReloadFailuresOnly,
		EnsureAttributes = ReloadFailuresOnly, Force = ReloadAlways, RefreshCache = ReloadAlways,
		// Names the media sources (060) use.
		Refresh = ReloadAlways, UseCached = Cached, WhenStale = ReloadFailuresOnly, RefreshOnlyUnknown = ReloadFailuresOnly,
		// Name the helper's media plug-in (011) uses.
		Bypass = ReloadAlways,
	}

	/// <summary>
	///     Whether drive information and drive space may come from the volume's cache.
	/// </summary>
	public enum DriveRefreshPolicy
	{
		Cached = 0,
		Reload,
		// Name the media hub (054) uses.
		Refresh = Reload,
		// Names the media transport (062) uses.
		UseCache = Cached,
		FromCache = Cached,
		Never = Cached,
		RefreshFromVolume = Reload,
		ForceRefresh = Reload,
		// Names the media device part (057) uses; DriveSpaceInfo.Refresh reads the free space
		// afresh with None.
		None = Reload,
		ForceRefreshAndWait = Reload,
		// Name the media format part (058) uses.
		NoRefresh = Cached,
		// Names the media sync engine (061) uses.
		Force = Reload, WillNeedFreshIfConnected = Reload,
	}
}
