/*
 * Typed playlist id over a long, marked as a provider reference, with an explicit cast from long.
 */
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
	public class IntegerPlaylistId : IntegerMediaId, IMediaProviderRef
	{
		public IntegerPlaylistId(long id) : base(id)
		{ }

		public static explicit operator IntegerPlaylistId(long id)
		{
			return new IntegerPlaylistId(id);
		}
	}
}
