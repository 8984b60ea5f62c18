using System;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     A location key marks on which volume of a unified drive a path lies. It is kept as a suffix
	///     "?&lt;volume&gt;" on the path ('?' never occurs in a real file name), e.g. "\\dev\media\a.mp3?Primary".
	/// </summary>
	public static class DriveMapping
	{
		private const char KeySeparator = '?';

		public static string AssignLocationKey(string path, UnifiedVolumeType volume)
		{
			return RemoveLocationKey(path) + KeySeparator + volume;
		}

		public static string RemoveLocationKey(string path)
		{
			UnifiedVolumeType volume;
			return TryGetLocationKey(path, out volume) ? path.Substring(0, path.LastIndexOf(KeySeparator)) : path;
		}

		public static bool HasLocationKey(string path)
		{
			UnifiedVolumeType volume;
			return TryGetLocationKey(path, out volume);
		}

		/// <summary>True when the path carries the key of the given volume.</summary>
		public static bool HasLocationKey(string path, UnifiedVolumeType volume)
		{
			UnifiedVolumeType key;
			return TryGetLocationKey(path, out key) && key == volume;
		}

		private static bool TryGetLocationKey(string path, out UnifiedVolumeType volume)
		{
			volume = UnifiedVolumeType.None;
			var separator = path == null ? -1 : path.LastIndexOf(KeySeparator);
			return separator >= 0 && Enum.TryParse(path.Substring(separator + 1), out volume) && volume != UnifiedVolumeType.None;
		}
	}
}
