/*
 * Contract that turns a file path into a checksum string.
 */
namespace Torrora.Common.Filesystem
{
	public interface IFileChecksum
	{
		string GetChecksum(IFilePath filePath);
	}
}
