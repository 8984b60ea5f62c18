/*
 * Derives an artist id from the upper-cased name's hash code, so "Abba" and "ABBA" share an id;
 * all null or empty names map to the hash of "Unknown".
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
	public sealed class IntegerArtistId : IntegerMediaId, IMediaProviderRef
	{
		public IntegerArtistId(string artistName) : this((long)(
														string.IsNullOrEmpty(artistName)
														? "Unknown".GetHashCode()
														: artistName.ToUpperInvariant().GetHashCode()))
		{ }

		public IntegerArtistId(long id) : base(id)
		{ }

		public static explicit operator IntegerArtistId(long id)
		{
			return new IntegerArtistId(id);
		}
	}
}
