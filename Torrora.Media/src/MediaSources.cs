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

		/// <summary>
		/// The desktop sources of a device source's media kind (the music device source gets MusicDesktop, iTunes
		/// and WMP); any other source has none.
		/// </summary>
		public static IEnumerable<MediaSource> RelatedDesktopSources(MediaSource deviceSource)
		{
			switch (deviceSource)
			{
				case MediaSource.MusicDevice:
					return Children(MediaSource.MusicDesktop);
				case MediaSource.PicturesDevice:
					return new[] { MediaSource.PicturesDesktop };
				case MediaSource.VideosDevice:
					return new[] { MediaSource.VideosDesktop };
				case MediaSource.DocsDevice:
					return new[] { MediaSource.DocsDesktop };
				default:
					return new MediaSource[0];
			}
		}
	}
}
