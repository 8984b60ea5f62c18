/*
 * Converts a MediaItemStatus to and from an integer code. ToInteger gives seven statuses the fixed
 * codes 0 to 6 and every other status 100 plus its enum value; ToMediaItemStatus undoes that
 * offset for codes of 100 or more, and reads codes of 6 or less as WifiMediaItemStatus, mapping
 * them by name.
 */
namespace Torrora.Media
{
	public static class TleMediaItemStatusConverter
	{
		private const int GenericStatusBase = 100;
		private const int MaxWifiStatus = 6;

		public static int ToInteger(MediaItemStatus status)
		{
			switch (status)
			{
				case MediaItemStatus.DRM: return 0;
				case MediaItemStatus.OTHER: return 1;
				case MediaItemStatus.SUPPORTED: return 2;
				case MediaItemStatus.UNCFILENOTFOUND: return 3;
				case MediaItemStatus.FILENOTFOUND: return 4;
				case MediaItemStatus.UNKNOWN: return 5;
				case MediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE: return 6;
				default: return GenericStatusBase + (int)status;
			}
		}

		public static MediaItemStatus ToMediaItemStatus(int status)
		{
			if (status >= GenericStatusBase)
			{
				return (MediaItemStatus)(status - GenericStatusBase);
			}

			// Negative codes also take this path; codes 7 to 99, and any wifi value not matched
			// below, fall through to a direct enum cast.
			if (status <= MaxWifiStatus)
			{
				var wifiStatus = (WifiMediaItemStatus)status;

				switch (wifiStatus)
				{
					case WifiMediaItemStatus.SUPPORTED: return MediaItemStatus.SUPPORTED;
					case WifiMediaItemStatus.UNCPATH: return MediaItemStatus.UNCFILENOTFOUND;
					case WifiMediaItemStatus.FILENOTFOUND: return MediaItemStatus.FILENOTFOUND;
					case WifiMediaItemStatus.UNKNOWN: return MediaItemStatus.UNKNOWN;
					case WifiMediaItemStatus.DRM: return MediaItemStatus.DRM;
					case WifiMediaItemStatus.OTHER: return MediaItemStatus.OTHER;
					case WifiMediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE: return MediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE;
				}
			}

			return (MediaItemStatus)status;
		}
	}
}
