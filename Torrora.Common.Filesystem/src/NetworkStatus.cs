/*
 * Network lookup outcome; zero, the default, is Unknown rather than an error.
 */
namespace Torrora.Common.Filesystem
{
	public enum NetworkStatus
	{
		Unknown = 0,
		NotFound = 1,
		Found = 2,
		Error = 3
	}
}
