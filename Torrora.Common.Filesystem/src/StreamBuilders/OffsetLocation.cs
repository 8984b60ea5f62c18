/*
 * Three positions valued zero to two in order; default is Start.
 */
namespace Torrora.Common.Filesystem.StreamBuilders
{
	public enum OffsetLocation
	{
		Start,
		Middle,
		End
	}
}
