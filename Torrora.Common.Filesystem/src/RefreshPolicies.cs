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
		// Names the DFTP file system (CalneVio.Services.FileSystem) uses.
		NoRefresh = Cached,
		AllowCacheRead = ReloadFailuresOnly,
		RefreshOnDemand = ReloadAlways,
		// Names the media images part (Torrora.Media.Images) uses.
		RefreshCacheOnException = ReloadFailuresOnly,
		QueryFileSystem = ReloadAlways,
		// Names the media hub (Torrora.Media) uses.
		None = Cached,
		Always = ReloadAlways,
		// Name the command runner (Torrora.Media.CommandRunner) uses.
		UseExistingInfo = Cached,
		PerformImmediateUpdate = ReloadAlways,
		ReturnCachedOnFailure = ReloadFailuresOnly,
		// Names the media transport (Torrora.Media.Transport) uses.
		FromHardware = ReloadAlways,
		ForceRefresh = ReloadAlways,
		// Names the media data access (Torrora.Media.DataAccess) uses.
		ForceRefreshFileInfo = ReloadAlways,
		ForceNotCached = ReloadAlways,
		RefreshIfNeeded = ReloadFailuresOnly,
		// Names the media device part (Torrora.Media.Device) uses.
		AlwaysRefreshInfo = ReloadAlways,
		GetFromFileSystemAndUpdateCachedValue = ReloadAlways,
		// Names the media format part (Torrora.Media.Format) uses.
		WaitForFullFileInfo = ReloadAlways,
		RefreshTwoSeconds = ReloadAlways,
		NeverRefresh = Cached,
		// Names the Documents feature (CalneVio.Documents) uses.
		Reload = ReloadAlways,
		Lazy = Cached,
		// Names the media sync engine (Torrora.Media.Sync) uses.
		DoNotRefresh = Cached, UseCachedIfPresent = ReloadFailuresOnly, UseCacheOrFileSystem = ReloadFailuresOnly,
		EnsureAttributes = ReloadFailuresOnly, Force = ReloadAlways, RefreshCache = ReloadAlways,
		// Names the media sources (Torrora.Media.Source) use.
		Refresh = ReloadAlways, UseCached = Cached, WhenStale = ReloadFailuresOnly, RefreshOnlyUnknown = ReloadFailuresOnly,
		// Name the helper's media plug-in (CalneVioHelper.Media) uses.
		Bypass = ReloadAlways,
	}

	/// <summary>
	///     Whether drive information and drive space may come from the volume's cache.
	/// </summary>
	public enum DriveRefreshPolicy
	{
		Cached = 0,
		Reload,
		// Name the media hub (Torrora.Media) uses.
		Refresh = Reload,
		// Names the media transport (Torrora.Media.Transport) uses.
		UseCache = Cached,
		FromCache = Cached,
		Never = Cached,
		RefreshFromVolume = Reload,
		ForceRefresh = Reload,
		// Names the media device part (Torrora.Media.Device) uses; DriveSpaceInfo.Refresh reads the free space
		// afresh with None.
		None = Reload,
		ForceRefreshAndWait = Reload,
		// Name the media format part (Torrora.Media.Format) uses.
		NoRefresh = Cached,
		// Names the media sync engine (Torrora.Media.Sync) uses.
		Force = Reload, WillNeedFreshIfConnected = Reload,
	}
}
