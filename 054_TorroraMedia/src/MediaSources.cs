using System.Collections.Generic;

namespace Torrora.Media
{
	public static class MediaSources
	{
		/// <summary>
		/// iTunes and WMP both map to MusicDesktop. Every other source maps to itself.
		/// </summary>
		public static MediaSource Base(MediaSource source)
		{
			switch (source)
			{
				case MediaSource.iTunes:
				case MediaSource.WMP:
					return MediaSource.MusicDesktop;
				default:
					return source;
			}
		}

		/// <summary>
		/// MusicDesktop yields iTunes, WMP and then itself. Every other source yields only itself.
		/// </summary>
		public static IEnumerable<MediaSource> Children(MediaSource source)
		{
			if (source == MediaSource.MusicDesktop)
			{
				yield return MediaSource.iTunes;
				yield return MediaSource.WMP;
			}

			yield return source;
		}
	}
}
