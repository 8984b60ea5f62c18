/*
 * Gathers fixed file names, name suffixes and prefixes, and wildcard patterns. BBThumbs is
 * assembled at compile time from ConstantFileExtensions, and MusicTrashFiles groups two of the
 * names into a list created when the class is first used.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Application.Utilities.Constants
{
	[CoverageExclude]
	public static class ConstantFileNames
	{
		public const string MediaSyncMobileAlxSetupFile = @"MediaSyncMobile\net_torrora_bb_bbvegas.alx";
		public const string PictureSelectionDataFile = "PictureSelectionInfo";
		public const string AlbumArtSettingsFile = "AlbumArt.fenreto";
		public const string BBThumbsWithoutExtension = "BBThumbs";
		/// <summary>
		/// Constant concatenation of BBThumbs, the dot and DatBbThumbs gives BBThumbs.dat at
		/// compile time.
		/// </summary>
		public const string BBThumbs = BBThumbsWithoutExtension + ConstantFileExtensions.ExtensionDot + ConstantFileExtensions.DatBbThumbs;
		public const string ITunesDefaultLibraryFilename = "iTunes Music Library.xml";
		public const string ITunesExe = "iTunes.exe";
		public const string MediaSyncLibraryFileName = "MediaSyncLibrary";
		public const string SettingsFilename = "bbMusicSync.settings";
		public const string SupportedDevicesXml = "supported_devices.xml";
		public const string WmpExe = "wmplayer.exe";
		public const string AlbumArtFileName = "folder.jpg";
		public const string PictureSessionDataSuffix = "_PictureSession";
		public const string VideoSessionDataSuffix = "_VideoSession";
		public const string VideoInformationFile = "VideoInformation";
		public const string PreTranscodedItemsFile = "PreTranscodedItems";
		public const string VideosNameForResource = "Videos";
		public const string PicturesNameForResource = "Pictures";
		/// <summary>
		/// TempFileSuffix equals TempFilePrefix followed by TempFileSuffixWithoutDot (. plus $$).
		/// The three are written separately, so a change to one does not reach the others.
		/// </summary>
		public const string TempFileSuffix = ".$$";
		public const string TempFilePrefix = ".";
		public const string TempFileSuffixWithoutDot = "$$";
		public const string Wildcard = "*";
		public const string WildcardWithExtensionDot = "*.";

		/// <summary>
		/// Holds BBThumbs.dat and folder.jpg, both taken from the constants above.
		/// </summary>
		public static readonly IList<string> MusicTrashFiles = new List<string> { BBThumbs, AlbumArtFileName };
	}
}
