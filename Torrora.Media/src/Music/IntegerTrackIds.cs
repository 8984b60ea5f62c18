/*
 * Two separate typed track ids over a long, each an item reference with an explicit cast from
 * long, so one is not passed where the other is expected without a conversion.
 */
using Torrora.Media.Common;

namespace Torrora.Media.Music
{
	public class IntegerTrackId : IntegerMediaId, IMediaItemRef
	{
		public IntegerTrackId(long id) : base(id)
		{ }

		public static explicit operator IntegerTrackId(long id)
		{
			return new IntegerTrackId(id);
		}
	}

	public class IntegerTrackLocalId : IntegerMediaId, IMediaItemRef
	{
		public IntegerTrackLocalId(long id) : base(id)
		{ }

		public static explicit operator IntegerTrackLocalId(long id)
		{
			return new IntegerTrackLocalId(id);
		}
	}
}
