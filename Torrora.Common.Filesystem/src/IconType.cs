/*
 * Marks an icon as folder or file; default is Folder, zero.
 */
namespace Torrora.Common.Filesystem
{
	public enum IconType
	{
		Folder = 0,
		File = 1
	}
}
