/*
 * Something that owns a folder path and reports whether it is missing.
 */
namespace Torrora.Common.Filesystem
{
	public interface IFolderOwner
	{
		IFolderPath FolderPath { get; }
		bool IsMissing { get; }
	}
}
