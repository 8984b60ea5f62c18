/*
 * Defines file extensions as bare strings with no leading dot, to be joined to a base name through
 * ExtensionDot. It also groups them into read-only lists by media kind: music, pictures, video,
 * documents and DRM-protected audio. The const fields are copied into each caller when it is
 * compiled. The static readonly lists are built once, when the class is first used, from the
 * consts declared above them. Several names share one value, so the string alone cannot tell which
 * constant a found extension came from.
 */
using System.Collections.Generic;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Application.Utilities.Constants
{
	/// <summary>
	/// This class provides convenient categorized constant strings for file
	/// extensions, such as 'jpg', 'mp3', etc.
	/// </summary>
	[CoverageExclude]
	public static class ConstantFileExtensions
	{
		/// <summary>
		/// Kept apart from the extensions so a name can be built as base + ExtensionDot +
		/// extension; ConstantFileNames.BBThumbs is built this way and comes out as BBThumbs.dat.
		/// </summary>
		public const string ExtensionDot = ".";

		public const string FenretoMetadata = "fenreto";
		public const string FenretoCorrupted = "cor";
		public const string BbThumbsTemp = "bbthumbs";
		public const string Asf = "asf";
		public const string Bmp = "bmp";
		public const string SyncActiveExtension = "active";
		public const string CertServerPublicKey = "cert";
		public const string ChgDeviceLibraryChanges = "chg";
		/// <summary>
		/// DatMediaChanges, DatBbThumbs, DatPictureSessionData and DatExtension all hold dat, and
		/// ArtAlbumLibrary and AlbumArt both hold art; matching on the value cannot separate them.
		/// </summary>
		public const string DatMediaChanges = "dat";
		public const string HostsFile = "hosts";
		/// <summary>
		/// Unlike the bare extensions around them, ChangesFile and CacheFile already contain a base
		/// name and a dot, so putting ExtensionDot in front of them gives .changes.dat or
		/// .cache.dat.
		/// </summary>
		public const string ChangesFile = "changes.dat";
		public const string CacheFile = "cache.dat";
		public const string TrkDownloadQueue = "trk";
		public const string PskDeviceToken = "psk";
		public const string FenretoDeleted = "fenretoDeleted";
		public const string ArtAlbumLibrary = "art";
		public const string AlbumArt = "art";
		public const string AlbumArtChanges = "artchanges";
		public const string FenretoBak = "bak";
		internal const string DatBbThumbs = "dat";
		public const string DatPictureSessionData = "dat";
		public const string Gif = "gif";
		public const string Itc = "itc";
		public const string Jpg = "jpg";
		public const string Jpeg = "jpeg";
		public const string M3uPlaylist = "m3u";
		public const string M4a = "m4a";
		public const string M4p = "m4p";
		public const string M4v = "m4v";
		public const string Mp2 = "mp2";
		public const string Mp3 = "mp3";
		public const string Mp4 = "mp4";
		public const string Aac = "aac";
		public const string Ac3 = "ac3";
		public const string Wma = "wma";
		public const string Wav = "wav";
		public const string Png = "png";
		public const string Settings = "settings";
		public const string TleLibrary = "tle";
		public const string IncrementalLibrary = "inc";
		public const string DeviceTleLibrary = "dtle";
		
		public const string Avi = "avi";
		public const string Flv = "flv";
		public const string Wmv = "wmv";
		public const string Dv = "dv";
		public const string Amr = "amr";
		public const string Mov = "mov";
		public const string _3gp = "3gp";
		public const string Mpg = "mpg";
		public const string Mpeg = "mpeg";
		public const string Mpeg4 = "mpeg4";
		public const string _3gp2 = "3gp2";
		public const string F4v = "f4v";
		public const string _3gpp = "3gpp";
		public const string Divx = "divx";
		public const string _3g2 = "3g2";
		public const string Mkv = "mkv";
		public const string M2ts = "m2ts";
		public const string Mts = "mts";

		// Extensions
		public const string DiscoveredTracks = "dst";
		/// <summary>
		/// The same txt text also appears as a literal in SupportedDocsExtensions and
		/// SupportedTxtExtensions rather than through this constant, so changing it here leaves
		/// those lists as they are.
		/// </summary>
		public const string TxtTransfer = "txt";
		public const string KeyExtension = "key";
		public const string DatExtension = "dat";
		public const string VdatVideoSessionData = "vdat";
		public const string Exe = "exe";

		/// <summary>
		/// Holds m4p through the M4p constant and m4b as a literal; neither is in
		/// SupportedMusicExtensions.
		/// </summary>
		public static readonly IList<string> DrmExtensions = new ReadOnlyList<string>(new[] { M4p, "m4b" });

		/// <summary>
		/// A 3-by-2 array. In each row, column 0 is a one-element array holding a dotted version
		/// string and column 1 is that version's extension list, so row i is read as [i, 0][0] and
		/// [i, 1]. All three rows list the same five extensions.
		/// Constants.UnsuspportedEncodingsByVersion uses the same layout and version keys.
		/// </summary>
		public static readonly string[,][] SupportedExtensionByVersion = new[,]
		                                                                 	{
		                                                                 		{
		                                                                 			new[] {"0.0.0.0"},
		                                                                 			new[] {Mp3, Wma, Aac, M4a, Wav}
		                                                                 			}, {
		                                                                 				new[] {"4.2.0.0"},
		                                                                 				new[] {Mp3, Wma, Aac, M4a, Wav}
		                                                                 				}, {
		                                                                 					new[] {"4.3.0.0"},
		                                                                 					new[] {Mp3, Wma, Aac, M4a, Wav}
		                                                                 					}
		                                                                 	};

		/// <summary>
		/// Every value in these lists is lower case, so a case-sensitive comparison against an
		/// upper-case extension such as JPG finds no match.
		/// </summary>
		public static readonly IList<string> SupportedPictureExtensions = new ReadOnlyList<string>(new [] { Jpg, Bmp, Png, Gif, Jpeg });

		/// <summary>The music extensions the device takes (those of SupportedExtensionByVersion); the media sources (Torrora.Media.Source) read it.</summary>
		public static readonly IList<string> SupportedMusicExtensions = new ReadOnlyList<string>(new[] { Mp3, Wma, Aac, M4a, Wav });

		/// <summary>
		/// Includes Mp2, which the music list leaves out, along with Mp4, M4v and Asf; M4a appears
		/// only in the music list.
		/// </summary>
		public static readonly IList<string> SupportedVideoExtensions =
			new ReadOnlyList<string>(new[] { Avi, Mov, Mp4, M4v, Mp2, Wmv, _3gp, Mpeg, Mpg, Asf, Mpeg4, _3gp2, F4v, _3gpp, Divx, _3g2, Mkv, M2ts, Mts });

		/// <summary>
		/// The office documents and text files the documents sync handles (Torrora.Media.Device ShellPathAssigner,
		/// Torrora.Media.Source DocsLibrary, CalneVio.Media).
		/// </summary>
		public static readonly IList<string> SupportedDocsExtensions =
			new ReadOnlyList<string>(new[] { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "rtf" });

		// The same documents by family (the media feature module's document icons, CalneVio.Media).
		public static readonly IList<string> SupportedDocExtensions = new ReadOnlyList<string>(new[] { "doc", "docx", "rtf" });
		/// <summary>
		/// SupportedDocsExtensions is exactly the union of SupportedDocExtensions and the four
		/// lists from here down, nine values in all, each written as a literal. Adding a format to
		/// one family list without also adding it there makes the two disagree.
		/// </summary>
		public static readonly IList<string> SupportedXlsExtensions = new ReadOnlyList<string>(new[] { "xls", "xlsx" });
		public static readonly IList<string> SupportedPptExtensions = new ReadOnlyList<string>(new[] { "ppt", "pptx" });
		public static readonly IList<string> SupportedTxtExtensions = new ReadOnlyList<string>(new[] { "txt" });
		public static readonly IList<string> SupportedPdfExtensions = new ReadOnlyList<string>(new[] { "pdf" });
	}
}
