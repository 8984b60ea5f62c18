/*
 * Small or large icon size; default(IconSize) is Small, value zero.
 */
namespace Torrora.Common.Filesystem
{
	public enum IconSize
	{
		Small = 0,
		Large = 1
	}
}
