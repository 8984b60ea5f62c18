using System;
using System.Collections.Generic;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     The volume of a network share root (\\server\share). Its free space is followed by polling.
	/// </summary>
	public class NetworkFileVolume : FileVolume
	{
		public NetworkFileVolume(IFolderPath rootFolder)
			: base(rootFolder)
		{
		}

		/// <summary>
		///     A new watcher polling this volume's free space; the caller starts, stops and disposes it.
		/// </summary>
		public NetworkDriveSpaceWatcher WatchDriveSpace()
		{
			return new NetworkDriveSpaceWatcher(this);
		}

		private readonly HashSet<string> _pathsThrowingOnTimeout = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		///     Marks the folder (with includeAncestors also the folders above it on this volume) as one whose
		///     network time-outs are to be reported by throwing rather than waited out (the media device part, Torrora.Media.Device).
		/// </summary>
		public void SetNetworkTimeoutToThrow(IFolderPath path, bool includeAncestors)
		{
			lock (_pathsThrowingOnTimeout)
			{
				for (IFolderPath folder = path; folder != null; folder = folder.IsRoot ? null : folder.Parent)
				{
					_pathsThrowingOnTimeout.Add(folder.OriginalPath);
					if (!includeAncestors)
					{
						break;
					}
				}
			}
		}
	}
}
