using System;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
	public sealed class IntegerAlbumId : IntegerMediaId, IMediaProviderRef
	{
		/// <summary>
		/// The id comes from the 32-bit string hash of the name plus the artist, upper-cased, so
		/// the same album by different artists gets different ids. A null or empty album name uses
		/// the hash of "Unknown" whatever the artist.
		/// </summary>
		public IntegerAlbumId(string albumName, string preferredArtist) : this((long)(
																			  string.IsNullOrEmpty(albumName)
																			  ? "Unknown".GetHashCode()
																			  : (albumName + preferredArtist).ToUpperInvariant().GetHashCode()
																		  ))
		{ }

		/// <summary>The id of an album known by its name alone (the media sources' device tracks, Torrora.Media.Source).</summary>
		public IntegerAlbumId(string albumName) : this(albumName, null)
		{
		}

		public IntegerAlbumId(long id) : base(id)
		{ }

		public static explicit operator IntegerAlbumId(long id)
		{
			return new IntegerAlbumId(id);
		}
	}
}
