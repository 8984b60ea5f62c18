/*
 * Reserves the two highest long values as playlist ids; each getter returns a new
 * IntegerPlaylistId.
 */
using Torrora.Media.Music;

namespace Torrora.Media
{
	public class SpecialMediaIds
	{
		public static IntegerPlaylistId DiscoveredPlaylistId { get { return new IntegerPlaylistId(long.MaxValue); } }
		public static IntegerPlaylistId DeviceSelectedPlaylistId { get { return new IntegerPlaylistId(long.MaxValue - 1); } }
	}
}
