/*
 * Keeps process-wide counters of app events in static fields: each Report method bumps one with
 * Interlocked so that concurrent callers lose no updates, the getters read the current value, and
 * ResetCounts sets all seven back to zero.
 */
using System.Threading;

namespace Torrora.Media
{
	public static class Stats
	{
		private static int __musicDeletedCount;
		private static int __iTunesUpdateCount;
		private static int __deviceSelectedCount;
		private static int __deviceNameChangeCount;
		private static int __reservedSpaceChangeCount;
		private static int __albumArtCount;
		/// <summary>
		/// Holds a running sum of the sizes passed to ReportAlbumArtCacheSizeAdded rather than a
		/// count of calls.
		/// </summary>
		private static int __albumArtCacheSizeCount;

		public static int MusicDeletedCount { get { return __musicDeletedCount; } }

		public static int ITunesUpdateCount { get { return __iTunesUpdateCount; } }

		public static int DeviceSelectedCount { get { return __deviceSelectedCount; } }

		public static int DeviceNameChangeCount { get { return __deviceNameChangeCount; } }

		public static int ReservedSpaceChangeCount { get { return __reservedSpaceChangeCount; } }

		public static int AlbumArtCount { get { return __albumArtCount; } }

		public static int AlbumArtCacheSizeCount { get { return __albumArtCacheSizeCount; } }

		public static void ReportMusicDeleted()
		{
			Interlocked.Increment(ref __musicDeletedCount);
		}

		public static void ReportITunesUpdate()
		{
			Interlocked.Increment(ref __iTunesUpdateCount);
		}

		public static void ReportDeviceSelected()
		{
			Interlocked.Increment(ref __deviceSelectedCount);
		}

		public static void ReportDeviceNameChange()
		{
			Interlocked.Increment(ref __deviceNameChangeCount);
		}

		public static void ReportReservedSpaceChange()
		{
			Interlocked.Increment(ref __reservedSpaceChangeCount);
		}

		public static void ReportAlbumArtAdded()
		{
			Interlocked.Increment(ref __albumArtCount);
		}

		public static void ReportAlbumArtCacheSizeAdded(int size)
		{
			// Interlocked.Add wraps on int overflow rather than throwing, and a negative size
			// lowers the total; for example, 5 then -2 leaves 3.
			Interlocked.Add(ref __albumArtCacheSizeCount, size);
		}

		/// <summary>
		/// Zeroes each field with a plain write, not Interlocked, so a report running at the same
		/// moment may land before or after its field is reset.
		/// </summary>
		public static void ResetCounts()
		{
			__musicDeletedCount = 0;
			__iTunesUpdateCount = 0;
			__deviceSelectedCount = 0;
			__deviceNameChangeCount = 0;
			__reservedSpaceChangeCount = 0;
			__albumArtCount = 0;
			__albumArtCacheSizeCount = 0;
		}
	}
}
