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
	}
}
