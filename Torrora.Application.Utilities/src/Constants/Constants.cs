/*
 * Collects numeric limits, byte sizes, timings, media parameters, identifiers and resource
 * addresses in one flat static class. Most entries are const, so their values are copied into each
 * calling assembly at compile time, and a change takes effect only once those callers are rebuilt.
 * The static readonly fields (the encoding table, MaxJavaAppsVersion and the FourCC lists) are
 * read at run time instead. Byte sizes are built from Kilobyte and Megabyte, and an overflow in
 * any of these constant expressions stops the build rather than wrapping.
 */
#region Using Directives

using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

#endregion

namespace Torrora.Application.Utilities.Constants
{
	[CoverageExclude]
	public static class Constants
	{
		/// <summary>
		/// Unknown is the first member and so has value 0, which is what an uninitialised
		/// TrackEncoding field holds.
		/// </summary>
		public enum TrackEncoding
		{
			Unknown,
			Supported,
			AppleLossless
		}

		public const string AppleLosslessEncodingIdentifier = "ALAC";
		public const string RemoteMediaSupportedDeviceOsVersion = "6.0";
		public const string RemoteMediaDebugDeviceOsVersion = "0.9";
		public const string RemoteMediaSupportedDeviceVersion = "1.0.1";

		public const string WifiMusicSyncModuleName = "net_torrora_bb_bbvegas_core";
		public const string WifiMusicSyncApplicationId = "net_torrora_mediasync";
		public const string WMSServerApplicationName = "CalneVioHelper";

		/// <summary>
		/// Same 3-by-2 layout and version keys as
		/// ConstantFileExtensions.SupportedExtensionByVersion: [i, 0][0] is the version and [i, 1]
		/// the encodings, and every row lists only AppleLosslessEncodingIdentifier.
		/// </summary>
		public static readonly string[,][] UnsuspportedEncodingsByVersion = new[,]
		                                                                    	{
		                                                                    		{new[] {"0.0.0.0"}, new[] {AppleLosslessEncodingIdentifier}},
		                                                                    		{new[] {"4.2.0.0"}, new[] {AppleLosslessEncodingIdentifier}},
		                                                                    		{new[] {"4.3.0.0"}, new[] {AppleLosslessEncodingIdentifier}}
		                                                                    	};

		public static readonly string MaxJavaAppsVersion = "99.9";

		/// <summary>
		/// Equals int.MaxValue, 2,147,483,647, so the id still fits in an int even though it is
		/// declared long.
		/// </summary>
		public const long AutoFillPlaylistId = 2147483647;
		/// <summary>
		/// 0x100000 is 1,048,576, the same number as Megabyte.
		/// </summary>
		public const int AutofillMarginOfError = 0x100000;
		public const int MaxAutofillChooseAttempts = 5;

		public const int RemoteMusicMaxTrackCount = 10000;
		/// <summary>
		/// RemoteMusicMaxTrackCount and RemoteMusicMaxTrackCount6 are both 10000 and
		/// RemoteMusicMaxTrackCount7 is 15000; they are separate literals, so raising one leaves
		/// the others unchanged.
		/// </summary>
		public const int RemoteMusicMaxTrackCount6 = 10000;
		public const int RemoteMusicMaxTrackCount7 = 15000;
		public const int RemoteMusicOverflowAllowance = 1000;


		public const string AutofillPlaylistName = "Autofill Tracks";
		public const string DiscoveredTracksPlaylistName = "Discovered Tracks";
		public const string CompilationsFolder = "Compilations";
		public const string UnknownFolder = "Unknown";
		public const string DeviceSelectedPlaylistName = "Wi-Fi music sync";
		public const string UnavailableFolder = "Unavailable";

		public const string AllMusic = "All Music";
		public const string VariousArtists = "{22D46451-DE9B-483f-8B71-BCB76A2EB410}";

		public const string GZipEncoding = "application/x-gzip";
		public const string HostsPrefix = "mediasync";
		public const string MediaSyncMobileAppId = "net_torrora_mediasync";

		public const string ITunesRegistryName = "iTunes";
		public const int ITunesVersionSupported = 124878859;
		public const int Kilobyte = 1024;
		/// <summary>
		/// Megabyte is 1,048,576, and BufferSize is six times that, 6,291,456. All three are int,
		/// which caps such products at 2,147,483,647.
		/// </summary>
		public const int Megabyte = Kilobyte*1024;
		public const int BufferSize = Megabyte*6;
		public const int MaxRetrieveVolumeAttempts = 6;
		public const int MaxEnableMassStorageAttempts = 5;
		public const int WmsStatusUpdatePeriodInSeconds = 5;
		public const int WmsStatusUpdateTimeoutInSeconds = 30;
		public const int DefaultPictureOptimizationFactor = 3;

		public const int SupportedWmpMajorVersion = 10;

		public const string UnknownAlbum = "Unknown";
		public const string UnknownLibraryItem = "Unknown";

		public const string VersionHeader = "version:";
		/// <summary>
		/// 307200 is 300 times Kilobyte.
		/// </summary>
		public const long MaxAlbumArtFileSize = 307200;
		public const int DaysToWaitBeforeAutoImportOfAlbumArt = 7;
		public const string AlbumArtInfoEventName = "CalneVio.AlbumArtInfoLock";
		public const byte AlbumThumbTag = 0xAA;
		public const byte AlbumArtTag = 0xAB;

		public const int TempFileExtensionLength = 4;

		//thumbnails constants
		public const int MaxThumbnailsInCache = 256;
		public const int NumberOfThreadsForDesktopThumbs = 5;
		public const int NumberOfThumbsPerDesktopBatch = 5;
		public const int NumberOfThreadsForDeviceThumbs = 5;
		public const int NumberOfThumbsPerDeviceBatch = 5;
		public const int ThumbnailCleanupTimeout = 20000;
		public const int ThumbnailLoadStabilizationTimeout = 200;
		public const int ThumbnailMaximumLoadsPerThread = 25;

		//drive storage constants
		public const long ReservedSpaceOnDesktop = 10*Megabyte*20;
		/// <summary>
		/// ReservedSpaceOnDesktop above works out to 10 × 1,048,576 × 20 = 209,715,200 bytes, or
		/// 200 MB. The product is computed in int before it widens to long, so it must stay below
		/// 2,147,483,647.
		/// </summary>
		public const int ReservedSpaceDefaultOnDevice = 10;
		public const int ThresholdForCheckingSpace = 100 * Megabyte;
		public const double SizeThresholdCapacityPercentage = 0.005;
		/// <summary>
		/// The maximum is 5 × Megabyte × 10 = 52,428,800 bytes (50 MB) and the minimum is 5,242,880
		/// bytes (5 MB). SizeThresholdCapacityPercentage is written as a fraction, 0.005 meaning
		/// half a percent, while SamplePercentage below is a whole number.
		/// </summary>
		public const long SizeThresholdCapacityMax = 5 * Megabyte * 10;
		public const long SizeThresholdCapacityMin = Megabyte * 5;
		public const int SamplePercentage = 5;
		/// <summary>
		/// Video's copy and transform increments, 10 and 90, add up to 100; music's (5 + 0) and
		/// pictures' (3 + 0) do not.
		/// </summary>
		public const int MusicCopyProgressIncrement = 5;
		public const int PictureCopyProgressIncrement = 3;
		public const int VideoCopyProgressIncrement = 10;
		public const int MusicTransformProgressIncrement = 0;
		public const int PictureTransformProgressIncrement = 0;
		public const int VideoTransformProgressIncrement = 90;

		// anything above 2 to 4 seconds has the risk of delaying critical events
		public const string WmiPollingIntervalInSeconds = "2";

		//file IO constants
		public const uint ThumbnailHeight = 84;
		/// <summary>
		/// ThumbnailWidth 112 by ThumbnailHeight 84 is a 4:3 shape, as is DefaultVideoWidth 320 by
		/// DefaultVideoHeight 240 below, while the default video thumbnail is square at 112 by 112.
		/// </summary>
		public const uint ThumbnailWidth = 112;

		//serialized binary indices
		public const int BaseSizeOfThumbsFile = 512;
		public const int AveragePictureThumbMetaDataSize = 2048;
		public const int AverageMusicThumbMetaDataSize = 256;

		public const int DefaultVideoBitrate = 1500000;
		public const int DefaultLowQualityBitrate = 384000;

		/// <summary>
		/// DefaultVideoBitrateFactor equals VideoBitrateFactorHigh; the Low, Medium and High
		/// factors are 0, 50 and 100.
		/// </summary>
		public const int DefaultVideoBitrateFactor = 100;
		public const int VideoBitrateConstant = 50;
		public const int VideoBitrateFactorLow = 0;
		public const int VideoBitrateFactorMedium = 50;
		public const int VideoBitrateFactorHigh = 100;
		public const int DefaultMaxFps = 24;

		public const int LowAudioBitrate = 64000;
		public const int HighAudioBitrate = 160000;

		public const int DefaultAudioSampleRate = 44100;
		public const int DefaultAudioChannelSupport = 2;

		public const double VideoThumbnailShrinkFactor = 0.25;

		public const int DefaultVideoThumbnailHeight = 112;
		public const int DefaultVideoThumbnailWidth = 112;

		public const int BitmapPixelWidth = 150;
		public const int MinimumBitmapPixelWidth = 150;

		public const int BitmapPixelHeight = 100;
		public const int MinimumBitmapPixelHeight = 100;

		public const string MusicCategoryDefaultWidth = "125*";

		public const int DefaultVideoHeight = 240;
		public const int DefaultVideoWidth = 320;

		public const int ImportedVideoThumbnailOffsetInSeconds = 0;
		public const int VideoThumbnailOffsetInSeconds = 120;
		public const double VideoThumbnailPercentageOfLengthForOffset = 0.33;

		public const int VideoInfoTimeoutInMilliseconds = 20000;
		public const int VideoThumbnailTimeoutInMilliseconds = 10000;

		/// <summary>
		/// Typed double so that dividing an int by it is a floating-point division: 50 / OneHundred
		/// gives 0.5, where 50 / 100 in int arithmetic gives 0.
		/// </summary>
		public const double OneHundred = 100;
		public const int DefaultPngBitDepth = 16;
		public const int DefaultImageBitDepth = 32;
		public const double VideoBitrateSizeEstimationFudgeFactor = 1.09;
		public const int AudioBitrateEstimateForTwoChannelSound = 192000;
		public const int AudioBitrateEstimateForSixChannelSound = 384000;
		public const double VideoFramesPerSecondGraceValue = .15;

		public const int NumberOfDaysBeforeCheckingUnsupportedVideos = 7;
		public const int UnsupportedVideoFileNumberThreshold = 20;
		public const double UnsupportedVideoGreaterThanThresholdPercentage = 0.50;
		/// <summary>
		/// Both thresholds are fractions, not whole percents: 0.50 is read as half.
		/// </summary>
		public const double UnsupportedVideoLessThanThresholdPercentage = 0.25;

		public const string NamedPipeBinding = "NamedPipeBinding";
		public const string VideoWorkerProcessName = "Torrora.Transcoder";
		public const string VideoWorkerTerminationEventName = "Torrora.Transcoder.TerminationEvent";
		/// <summary>
		/// A net.pipe URI names a Windows Communication Foundation named-pipe endpoint on the local
		/// machine. A client reaches the service only when this address matches the one the service
		/// listens on.
		/// </summary>
		public const string VideoWorkerAddress = "net.pipe://localhost/TorroraTranscoderWorkerProcess";
		public const string VideoWorkerInitializationEventName = "Torrora.Transcoder.InitializationEvent";

		public const string DesktopWifiNamedPipeAddress = "net.pipe://localhost/CalneVio.MediaServer";
		public const string WifiServerNamedPipeAddress = "net.pipe://localhost/CalneVioHelper.MediaServer";

		public const string AllDevicesModelNumber = "ALL";

		public const double TaskDelayMinimumMillis = 2000;

		public const int DotNetBaseVersion = 2;
		public const int DotNetSp2Version = 3053;

		public const double UpdateOnStartupDelay = 20;

		// Extended Exif Tag IDs
		public const int ExifTagIdMakerNotes = 0x927C;
		/// <summary>
		/// Tag numbers follow the EXIF standard. 0x0000, 0x0002 and 0x001E are GPS tags, numbered
		/// within the GPS directory, so they are meaningful only when read from that directory.
		/// </summary>
		public const int ExifTagIdGpsVersionId = 0x0000;
		public const int ExifTagIdGpsLatitudeId = 0x0002;
		public const int ExifTagIdGpsDifferential = 0x001E;
		public const int ExifTagIdImageWidth = 0x0100;
		public const int ExifTagIdImageHeight = 0x0101;
		public const int ExifTagIdOrientation = 0x0112;

		/// <summary>
		/// These are the TIFF/EXIF field type codes 3 and 4, the 16-bit and 32-bit unsigned
		/// integers, whose element sizes the two Len constants below give as 2 and 4 bytes.
		/// </summary>
		public const short ExifTagPropertyTypeUInt16 = 3;
		public const short ExifTagPropertyTypeUInt32 = 4;
		public const short ExifTagPropertyTypeInt32Array = 7;

		public const short ExifTagPropertyUInt16Len = 2;
		public const short ExifTagPropertyUInt32Len = 4;
		
		/// <summary>
		/// EXIF orientation runs from 1 to 8, with 1 meaning the image is stored upright; a value
		/// outside that range matches none of these constants.
		/// </summary>
		public const short ExifOrientationNormal = 0x0001;
		public const short ExifOrientationMirrorHorz = 0x0002;
		public const short ExifOrientationRotate180 = 0x0003;
		public const short ExifOrientationMirrorVert = 0x0004;
		public const short ExifOrientationMirrorHorzRotate270 = 0x0005;
		public const short ExifOrientationRotate90 = 0x0006;
		public const short ExifOrientationMirrorHorzRotate90 = 0x0007;
		public const short ExifOrientationRotate270 = 0x0008;

		/// <summary>
		/// A smaller number marks a higher priority: High is 1 and Low is 100.
		/// </summary>
		public const int SortPriorityHigh = 1;
		public const int SortPriorityMedium = 50;
		public const int SortPriorityLow = 100;

		public const long WmpBackupAllMusicId = 42;

		// Don't localize
		public const string HttpServerSetupExeName = "CalneVio.HttpServerSetup.exe";

		/// <summary>
		/// Each code is an upper-case four-character string, and each entry of
		/// DefaultFourCcCodesThatDoNotRequireTranscoding also appears in this list.
		/// </summary>
		public static readonly IList<string> SupportedFourCcCodes = new ReadOnlyList<string>(new[]
		                                                                    	{
		                                                                    		"AVC1", "DAVC", "DIVX", "XVID", "FMP4", // mpeg-4
		                                                                    		"MPEG", "MP4V", "MP4S", "H263", "H264", // mpeg-4
		                                                                    		"WMV1", "WMV2", "WMV3", "WVC1", // wmv
		                                                                    		"YV12", "YUY2"
		                                                                    	});
		public static readonly IList<string> DefaultFourCcCodesThatDoNotRequireTranscoding = new ReadOnlyList<string>(new[] { "FMP4", "WMV3", "YV12", "YUY2" });

		/// <summary>
		/// These are WPF pack URIs: application:,,, refers to the running application, and the
		/// ;component/ path refers to a resource compiled into the named assembly. The image files
		/// must be built into that assembly as resources for these to resolve.
		/// </summary>
		public const string SmallGallaViaIconUri = "pack://application:,,,/CalneVio.Documents;component/Resources/GallaViaTM_small.png";
		public const string InternalMemoryIconUri = "pack://application:,,,/CalneVio.Documents;component/Resources/InternalMemoryIcon.png";
		public const string ExternalMemoryIconUri = "pack://application:,,,/CalneVio.Documents;component/Resources/ExternalMemoryIcon.png";

		public const string InternalMemoryIconLargeUri = "pack://application:,,,/CalneVio.Documents;component/Resources/InternalMemoryIcon_32x32.png";
		public const string ExternalMemoryIconLargeUri = "pack://application:,,,/CalneVio.Documents;component/Resources/ExternalMemoryIcon_32x32.png";
		public const string SmallFolderIconUri = "pack://application:,,,/CalneVio.Documents;component/Resources/SmallFolder.png";
		/// <summary>
		/// Unlike the pack URIs above, these are relative paths, resolved against the location of
		/// whatever references them.
		/// </summary>
		public const string ArrowLeftImagePath = "../Resources/ArrowLeft_24x24.png";
		public const string ArrowRightImagePath = "../Resources/ArrowRight_24x24.png";

		public const int SyncProgressUIDelayInterval = 5;
		public const int SyncProgressUIDelay = 1;
		/// <summary>
		/// 50 × Kilobyte is 51,200 bytes.
		/// </summary>
		public const int DriveSpaceChangeThreshold = 50 * Kilobyte;

		public const string FolderDropIllustration = "FolderDropIllustration";
		public const string FolderDragIllustration = "FolderDragIllustration";

		public const string FilesNotTransferredLinkAutomationId = "UntransferredFiles";

		public const string SyncAllAutomationId = "Sync All";
	}
}
