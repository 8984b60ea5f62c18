using System;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     Enumerates the extract image options.
	/// </summary>
	[Flags]
	public enum ExtractImageOptions
	{
		/// <summary>
		///     Asynchronous extraction is preferred.
		/// </summary>
		Async = 0x0001,

		/// <summary>
		///     Extracted image should be cached.
		/// </summary>
		Cache = 0x0002,

		/// <summary>
		///     Extracted image should preserve aspect ratio.
		/// </summary>
		AspectRatio = 0x0004,

		/// <summary>
		///     Appears that the extraction will take place in a offline context
		/// </summary>
		Offline = 0x0008,

		/// <summary>
		///     If a cached item has been flagged as "low quality" but the extractor can
		///     generate a higher quality item, the extractor should do so, update the cached
		///     item and write a new thumbnail.
		/// </summary>
		Gleam = 0x0010,

		/// <summary>
		///     Image is being extracted for use on screen
		/// </summary>
		Screen = 0x0020,

		/// <summary>
		///     Request that image be generated at specified size.
		/// </summary>
		OriginalSize = 0x0040,

		/// <summary>
		///     Generate image without any additional decoration
		/// </summary>
		NoStamp = 0x0080,

		/// <summary>
		///     Don't apply any additional border.
		/// </summary>
		NoBorder = 0x0100,

		/// <summary>
		///     This will let the handler know to extract the thumbnail quickly as we
		///     expect EXTRACT to be called again for a higher quality image if one is
		///     available.
		/// </summary>
		Quality = 0x0200
	}
}
