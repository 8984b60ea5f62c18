using System;
using System.Runtime.InteropServices;
using Torrora.Common.Filesystem.Shell;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     The user's and the machine's standard folders as folder paths, and the shell's desktop folder.
	/// </summary>
	public static class SpecialFolders
	{
		static SpecialFolders()
		{
			MyVideosFolderHardcoded = "My Videos";
		}

		/// <summary>
		///     Name of the videos folder inside My Documents, for systems without a videos special folder (the program
		///     sets its localized name at start).
		/// </summary>
		public static string MyVideosFolderHardcoded { get; set; }

		/// <summary>
		///     The names the pictures and videos folders show (the media sources' lists, Torrora.Media.Source, name their lists so).
		/// </summary>
		public static string MyPicturesLocalizedFileName
		{
			get { return MyPictures.FolderName; }
		}

		public static string MyVideosLocalizedFileName
		{
			get { return MyVideos.FolderName; }
		}

		public static IFolderPath MyDocuments
		{
			get { return Environment.SpecialFolder.MyDocuments.ToFolderPath(); }
		}

		public static IFolderPath MyMusic
		{
			get { return Environment.SpecialFolder.MyMusic.ToFolderPath(); }
		}

		public static IFolderPath MyPictures
		{
			get { return Environment.SpecialFolder.MyPictures.ToFolderPath(); }
		}

		public static IFolderPath MyVideos
		{
			get { return Environment.SpecialFolder.MyVideos.ToFolderPath() ?? MyDocuments.Combine<IFolderPath>(MyVideosFolderHardcoded); }
		}

		public static IFolderPath CommonMusic
		{
			get { return Environment.SpecialFolder.CommonMusic.ToFolderPath(); }
		}

		public static bool IsAtLeastVista
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
		}

		/// <summary>
		///     A Vista known folder (the media sources ask for the music folder).
		/// </summary>
		public static IFolderPath VistaKnownFolderPath(VistaFolders.KnownFolder knownFolder)
		{
			return ((Environment.SpecialFolder)knownFolder).ToFolderPath();
		}

		/// <summary>
		///     The root of the shell namespace; null when the shell gives none.
		/// </summary>
		public static IShellFolder GetDesktopFolder()
		{
			IShellFolder desktopFolder;
			return SHGetDesktopFolder(out desktopFolder) == 0 ? desktopFolder : null;
		}

		[DllImport("shell32.dll")]
		private static extern int SHGetDesktopFolder(out IShellFolder ppshf);
	}
}
