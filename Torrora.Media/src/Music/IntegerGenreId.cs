/*
 * Derives a genre id from the upper-cased name's hash code, so names differing only in case share
 * an id; unlike IntegerArtistId, an empty name gets no "Unknown" fallback.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
	public sealed class IntegerGenreId : IntegerMediaId, IMediaProviderRef
	{
		public IntegerGenreId(string genreName) : this((long)
													  genreName.ToUpperInvariant().GetHashCode())
		{ }

		public IntegerGenreId(long id) : base(id)
		{ }

		public static explicit operator IntegerGenreId(long id)
		{
			return new IntegerGenreId(id);
		}
	}
}
