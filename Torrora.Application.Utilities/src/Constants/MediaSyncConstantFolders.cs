/*
 * Names the folders the application reads and writes, in two groups. Device folders are relative
 * names written with backslash separators; desktop folders are IFolderPath values. The desktop
 * paths are built from one another when the class first initialises, mostly beneath
 * ApplicationData, using the private segment names declared just before them. A new cache folder
 * is added by declaring its segment name and combining it with a path that is already initialised.
 */
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities.Attributes;
using Constants = CalneVio.Common.Constants.ConstantFolders;

namespace Torrora.Application.Utilities.Constants
{
	/// <summary>
	/// Common constant strings/ints (as appropriate) for the Media Sync Desktop
	/// application.
	/// </summary>
	[CoverageExclude]
	public class MediaSyncConstantFolders
	{
		public const string PlaylistFolder = "Playlists";
		public const string TmpName = "tmp";

		public const string DeviceLegacyCompilationsFolderName = "Compilations";
		public const string DeviceLegacyUnknownFolderName = "Unknown";
		public const string DeviceExternalRootFolderName = "GallaVia";
		/// <summary>
		/// Device values are relative and may span several levels separated by backslashes, as here
		/// and in DeviceMusicFolderName.
		/// </summary>
		public const string DeviceInternalRootFolder = @"home\user";

		// The network devices cannot actually specify the root path, so the value of this const is never used. We just need a way to differentiate between devices.
		public const string DeviceNetworkRootFolder = "";
		public const string DeviceNetworkPictureCameraFolder = "Camera";
		/// <summary>
		/// Both Camera constants hold the same text, and DeviceCameraFolderName below differs from
		/// them only in letter case.
		/// </summary>
		public const string DeviceNetworkVideoCameraFolder = "Camera";
		public const string DeviceNetworkSystemFolderName = "dtm";

		public const string DeviceSystemFolderName = "system";
		public const string DeviceMusicFolderName = @"music\Media Sync";
		public const string DeviceVideoFolderName = "videos";
		public const string DevicePictureFolderName = "pictures";
		public const string DeviceNetworkPictureFolderName = "Photos";
		public const string DeviceNetworkDownloadsFolderName = "Downloads";
		public const string DeviceCameraFolderName = "camera";
		public const string DeviceBbThumbsDbFolderNameInternal = @"appdata\torrora\media";
		/// <summary>
		/// Built with string.Format when the class initialises, joining
		/// DeviceExternalRootFolderName, DeviceSystemFolderName and media with backslashes. Because
		/// it is not const, it cannot be used where C# requires a constant, such as an attribute
		/// argument or a case label.
		/// </summary>
		public static string DeviceBbThumbsDbFolderNameSdCard = string.Format(@"{0}\{1}\media", DeviceExternalRootFolderName, DeviceSystemFolderName);
		public static string DeviceSamplesFolderName = "samples";
		public const string DeviceSettingsFolderName = "Media Sync";
		public const string DeviceFolderPathTooLong = "FolderPathsTooLongToDisplay"; //Don't localize

		/// <summary>
		/// Both desktop folder names have the same text as DeviceExternalRootFolderName but are
		/// separate literals.
		/// </summary>
		public const string DesktopPictureFolderName = "GallaVia";
		public const string DesktopVideoFolderName = "GallaVia";

		public const string DesktopCommonProgramFilesSharedApplications = @"Contoso Mobile\Shared\Applications";

		/// <summary>
		/// {0} is a string.Format placeholder: formatting with x yields Help\x\ followed by the
		/// file name, and formatting with no argument throws FormatException.
		/// </summary>
		public const string HelpFilePath = @"Help\{0}\GallaVia_Media_Sync_Help.chm";
		public const string DeviceDocumentsFolderName = "documents";

		// Application data directories
		private const string DesktopTorroraFolderName = "Contoso Mobile";
		/// <summary>
		/// Private segment names used only to build the IFolderPath fields below.
		/// DesktopTorroraFolderName has the same text as the first segment of
		/// DesktopCommonProgramFilesSharedApplications, which is written out separately.
		/// </summary>
		private const string DesktopMediaSyncFolderName = "GallaVia Media Sync";
		private const string DesktopITunesDataSubFolderName = "iTunes";
		private const string DesktopAlbumArtFolderName = "AlbumArt";
		private const string DesktopMobileAlbumArtFolderName = "MobileAlbumArt";
		private const string DesktopTleArchiveFolderName = "TleArchive";
		private const string DesktopSupportedDevicesDataFolderName = "Data";
		private const string DeviceFenretoCacheFolderName = "DeviceFenretoCache";
		private const string CollectionsFenretoCacheFolderName = "Collections";
		private const string DesktopThumbnailCacheFolderName = "ThumbnailCache";
		private const string SyncedItemsCacheFolderName = "SyncedItemsCache";

		/// <summary>
		/// Static initializers run in the order written, and the fields below build on
		/// ApplicationData, DeviceFenretoCache and ITunesDefault. Moving one of those below a field
		/// that uses it would make the type initializer fail with a null reference.
		/// </summary>
		public static readonly IFolderPath ApplicationData = CalneVio.Common.Constants.ConstantFolders.ApplicationDataRoot.Combine(DesktopTorroraFolderName, DesktopMediaSyncFolderName);
		public static readonly IFolderPath UserMediaSyncArtCache = ApplicationData.Combine(DesktopAlbumArtFolderName);
		public static readonly IFolderPath UserMobileAlbumArtCache = ApplicationData.Combine(DesktopMobileAlbumArtFolderName);
		public static readonly IFolderPath UserMobileTleArchive = ApplicationData.Combine(DesktopTleArchiveFolderName);
		public static readonly IFolderPath MediaSyncUserSupportedDevices = ApplicationData.Combine(DesktopSupportedDevicesDataFolderName);
		/// <summary>
		/// Taken as it is from the common folder constants rather than placed under ApplicationData
		/// like its neighbours.
		/// </summary>
		public static readonly IFolderPath PerDeviceApplicationData = CalneVio.Common.Constants.ConstantFolders.DeviceCacheDataPath;
		public static readonly IFolderPath DeviceFenretoCache = ApplicationData.Combine(DeviceFenretoCacheFolderName);
		/// <summary>
		/// Sits one level below DeviceFenretoCache, which itself sits under ApplicationData.
		/// </summary>
		public static readonly IFolderPath CollectionsFenretoCache = DeviceFenretoCache.Combine(CollectionsFenretoCacheFolderName);
		public static readonly IFolderPath DesktopThumbnailCache = ApplicationData.Combine(DesktopThumbnailCacheFolderName);
		public static readonly IFolderPath SyncedItemsCache = ApplicationData.Combine(SyncedItemsCacheFolderName);
		public static readonly IFolderPath ITunesDefault = SpecialFolders.MyMusic.Combine(DesktopITunesDataSubFolderName);
		/// <summary>
		/// Rooted in the user's My Music folder rather than the application data root, two segments
		/// below ITunesDefault.
		/// </summary>
		public static readonly IFolderPath ITunesArtCache = ITunesDefault.Combine("Album Artwork", "Download");
	}
}
