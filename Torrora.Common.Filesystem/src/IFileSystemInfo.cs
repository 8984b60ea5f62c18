/*
 * Exposes a path's creation and last-write times, in both local and UTC form.
 */
using System;

namespace Torrora.Common.Filesystem
{
	public interface IFileSystemInfo
	{
		DateTime CreationTime { get; }
		DateTime CreationTimeUtc { get; }
		DateTime LastWriteTimeUtc { get; }
		DateTime LastWriteTime { get; }
	}
}
